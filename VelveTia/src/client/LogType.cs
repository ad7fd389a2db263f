namespace velvetia.client
{
	using System;
	using bedrock.util;

	/// <summary>Where a Log.Message goes: the debug log, the event log window, a balloon.</summary>
	[Flags, RCS("$Header$")]
	public enum LogType
	{
		debug = 1,
		eventlog = 2,
		balloon = 4,
		catchable = eventlog | balloon,
		all = debug | eventlog | balloon
	}
}
