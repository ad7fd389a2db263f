namespace velvetia.client
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using bedrock.util;
	using jabber.client;
	using jabber;
	using velvetia.protocol;

	/// <summary>
	/// Dialog that asks for the name of a new album.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/NewGallery.cs,v 1.6 2003/04/30 02:30:41 devuser Exp $")]
	public class NewAlbum : System.Windows.Forms.Form {
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.TextBox albumName;
		private System.Windows.Forms.Label label1;

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.CheckBox viewOnlyCheckBox;
		private JabberClient mJabberClient ;
		//local vars
		private bool mLetMeClose = false;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private AlbumManager mAlbumsManager;

		public NewAlbum(JabberClient jabberClient, AlbumManager AlbumManager)
		{
			InitializeComponent();
			// save local data
			mJabberClient = jabberClient ;
			mAlbumsManager = AlbumManager;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if ( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.albumName = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.viewOnlyCheckBox = new System.Windows.Forms.CheckBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(448, 128);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(360, 128);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// albumName
			// 
			this.albumName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.albumName.Location = new System.Drawing.Point(25, 72);
			this.albumName.Name = "albumName";
			this.albumName.Size = new System.Drawing.Size(489, 26);
			this.albumName.TabIndex = 0;
			this.albumName.Text = "";
			this.albumName.TextChanged += new System.EventHandler(this.albumName_TextChanged);
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(504, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Create New Album Named:";
			// 
			// viewOnlyCheckBox
			// 
			this.viewOnlyCheckBox.BackColor = System.Drawing.SystemColors.Control;
			this.viewOnlyCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.viewOnlyCheckBox.Location = new System.Drawing.Point(16, 128);
			this.viewOnlyCheckBox.Name = "viewOnlyCheckBox";
			this.viewOnlyCheckBox.Size = new System.Drawing.Size(224, 24);
			this.viewOnlyCheckBox.TabIndex = 4;
			this.viewOnlyCheckBox.Text = "Don\'t Let Other Members Add Images";
			// 
			// errorProvider
			// 
			this.errorProvider.DataMember = null;
			// 
			// NewAlbum
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(544, 166);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																	this.viewOnlyCheckBox,
																																	this.label1,
																																	this.albumName,
																																	this.cancelButton,
																																	this.okButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewAlbum";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewAlbum_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The trimmed name is written back into the box, so the user sees exactly the name that is
		/// sent.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
			string albumNameText = albumName.Text = albumName.Text.Trim() ;
			//make sure text in textbox is a valid name
			if (mAlbumsManager.IsValidAlbumName(albumNameText) ) {
				mAlbumsManager.CreateNewAlbum(albumNameText, viewOnlyCheckBox.Checked, new AlbumManager.CreateAlbumResult(AlbumsManager_CreateAlbumResult));
				// The dialog may close only after a valid name has been submitted. With an invalid
				// name the Closing handler cancels, and the dialog stays open with the error
				// shown. Mono asks to close before this handler runs, so the close is asked again.
				mLetMeClose = true;
				DialogResult = DialogResult.OK;
			} else {
				errorProvider.SetError(albumName,"The name cannot contain any of the following characters:\n          / \\ \" : ? * < > |");
			}
		}

		/// <summary>
		/// The result is ignored, because the dialog has already closed before creation completes.
		/// </summary>
		private void AlbumsManager_CreateAlbumResult(bool created, AlbumElement album) {//do nothing especial
		}

		private void albumName_TextChanged(object sender, System.EventArgs e) {
			//if we have a valid name, remove error provider
			if (mAlbumsManager.IsValidAlbumName( albumName.Text) ) {
				// An empty string clears the error icon.
				errorProvider.SetError(albumName,"");
			}
		}

		/// <summary>
		/// OK and Cancel both carry a DialogResult and would close the form. This veto keeps it
		/// open unless one of the click handlers has set mLetMeClose, or the close box cancels.
		/// </summary>
		private void NewAlbum_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
			if ( !mLetMeClose && DialogResult != DialogResult.Cancel ) {
				e.Cancel = true;
			}
		}

		private void cancelButton_Click(object sender, System.EventArgs e) {
			mLetMeClose = true;
			DialogResult = DialogResult.Cancel;
		}
	}
}
