namespace velvetia.client
{
	using bedrock.util;

	/// <summary>
	/// The New Album Wizard of the toolbar and Ctrl+N: the New Album dialog, for the signed-on
	/// user's album manager.
	/// </summary>
	[RCS("$Header$")]
	public class WizardForm : NewAlbum
	{
		public WizardForm() : base(MainWindow.JabberClient, MainWindow.AlbumManager)
		{
			this.Text = "New Album Wizard";
		}
	}
}
