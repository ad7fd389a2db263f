namespace velvetia.client
{
	using System.Runtime.InteropServices;
	using bedrock.util;

	/// <summary>
	/// The printer's unprintable margin at the top left, in hundredths of an inch, from the
	/// device context it prints through.
	/// </summary>
	[RCS("$Header$")]
	public class MarginInfo
	{
		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(int hdc, int index);

		private const int LOGPIXELSX = 88;
		private const int LOGPIXELSY = 90;
		private const int PHYSICALOFFSETX = 112;
		private const int PHYSICALOFFSETY = 113;

		private float mLeft, mTop;

		public MarginInfo(int hdc)
		{
			mLeft = GetDeviceCaps(hdc, PHYSICALOFFSETX) * 100f / GetDeviceCaps(hdc, LOGPIXELSX);
			mTop = GetDeviceCaps(hdc, PHYSICALOFFSETY) * 100f / GetDeviceCaps(hdc, LOGPIXELSY);
		}

		public float Left { get { return mLeft; } }
		public float Top { get { return mTop; } }
	}
}
