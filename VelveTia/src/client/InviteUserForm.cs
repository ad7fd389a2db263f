/*
 * Lets the user pick roster names in an IPListPicker and, on OK, invites the picked names to the
 * given album through MainWindow.AlbumManager.
 */
namespace velvetia.client {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;

	using velvetia.protocol;

	using bedrock.util;

	/// <summary>
	/// Form used to invite users to a particular album.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/InviteUserForm.cs,v 1.13 2003/04/30 02:30:41 cvsuser Exp $")]
	public class InviteUserForm : Form
	{
		private AlbumElement mAlbum;

		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private IPListPicker inviteUsersListPicker;
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Initializes a new instance of InviteUserForm.
		/// </summary>
		/// <param name="album">Where the invitation is going.</param>
		/// <param name="roster">List of users to give the user to choose from.</param>
		public InviteUserForm(AlbumElement album, string[] roster)
		{
			InitializeComponent();

			mAlbum = album;
			// The List setter sorts the roster array itself in place.
			inviteUsersListPicker.List = roster;
			// Replaces the designer title; album must be non-null here.
			Text = "VelveTia: Invite Users to Album '" + mAlbum.AlbumName + "'";
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.inviteUsersListPicker = new velvetia.client.IPListPicker();
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(200, 176);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(288, 176);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 1;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// inviteUsersListPicker
			// 
			this.inviteUsersListPicker.Location = new System.Drawing.Point(64, 8);
			this.inviteUsersListPicker.Name = "inviteUsersListPicker";
			this.inviteUsersListPicker.Size = new System.Drawing.Size(304, 152);
			this.inviteUsersListPicker.TabIndex = 7;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 8;
			this.label1.Text = "Users:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// InviteUserForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(378, 208);
			this.ControlBox = false;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.inviteUsersListPicker);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InviteUserForm";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "VelveTia: Invite Users to Your Album";
			this.Activated += new System.EventHandler(this.InviteUserForm_Activated);
			this.ResumeLayout(false);

		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			// Values removes empty and duplicate names, or yields the list selection alone when
			// nothing was typed.
			MainWindow.AlbumManager.InviteUsers(mAlbum, inviteUsersListPicker.Values);
		}

		private void InviteUserForm_Activated(object sender, System.EventArgs e)
		{
			// Calls IPListPicker's own Focus, which puts the caret in its text box, on each
			// activation.
			inviteUsersListPicker.Focus();
		}
	}
}
