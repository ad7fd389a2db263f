/*
 * Builds the window title and a default subject from the album name and the sender's first and
 * last names. The user can set the address, subject and message. Send hands these to the main
 * window's album manager, and the button's OK result closes the modal dialog; Cancel sends
 * nothing.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;
	using jabber.client;
	using velvetia.protocol;

	/// <summary>
	/// Tells a friend about an album by e-mail: the mail carries a picture strip of the album
	/// and a link that lets the friend in.
	/// </summary>
	[RCS("$Header$")]
	public class TellAFriendForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button sendButton;
		private System.Windows.Forms.Button cancelButton;
		private AlbumElement mAlbum;
		private System.Windows.Forms.Label toLabel;
		private System.Windows.Forms.TextBox toTextBox;
		private System.Windows.Forms.Label subjectLabel;
		private System.Windows.Forms.TextBox subjectTextBox;
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.TextBox messageTextBox;

		public TellAFriendForm(JabberClient jc, AlbumElement album, PresenceStatus me)
		{
			InitializeComponent();
			mAlbum = album;
			Text = "Tell a Friend about " + album.AlbumName;
			subjectTextBox.Text = me.FirstName + " " + me.LastName + " wants to share the album " + album.AlbumName + " with you";
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.sendButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.toLabel = new System.Windows.Forms.Label();
			this.toTextBox = new System.Windows.Forms.TextBox();
			this.subjectLabel = new System.Windows.Forms.Label();
			this.subjectTextBox = new System.Windows.Forms.TextBox();
			this.messageLabel = new System.Windows.Forms.Label();
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// toLabel
			// 
			this.toLabel.Location = new System.Drawing.Point(16, 16);
			this.toLabel.Name = "toLabel";
			this.toLabel.Size = new System.Drawing.Size(96, 20);
			this.toLabel.Text = "Friend's e-mail:";
			// 
			// toTextBox
			// 
			this.toTextBox.Location = new System.Drawing.Point(120, 16);
			this.toTextBox.Name = "toTextBox";
			this.toTextBox.Size = new System.Drawing.Size(216, 20);
			this.toTextBox.TabIndex = 0;
			// 
			// subjectLabel
			// 
			this.subjectLabel.Location = new System.Drawing.Point(16, 44);
			this.subjectLabel.Name = "subjectLabel";
			this.subjectLabel.Size = new System.Drawing.Size(96, 20);
			this.subjectLabel.Text = "Subject:";
			// 
			// subjectTextBox
			// 
			this.subjectTextBox.Location = new System.Drawing.Point(120, 44);
			this.subjectTextBox.Name = "subjectTextBox";
			this.subjectTextBox.Size = new System.Drawing.Size(216, 20);
			this.subjectTextBox.TabIndex = 1;
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(16, 72);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(96, 20);
			this.messageLabel.Text = "Message:";
			// 
			// messageTextBox
			// 
			this.messageTextBox.Location = new System.Drawing.Point(120, 72);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.Size = new System.Drawing.Size(216, 80);
			this.messageTextBox.TabIndex = 2;
			// 
			// sendButton
			// 
			this.sendButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.sendButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.sendButton.Location = new System.Drawing.Point(186, 162);
			this.sendButton.Name = "sendButton";
			this.sendButton.Size = new System.Drawing.Size(75, 23);
			this.sendButton.TabIndex = 10;
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(269, 162);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			// 
			// TellAFriendForm
			// 
			this.AcceptButton = this.sendButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 196);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.sendButton,
				this.cancelButton,
				this.toLabel,
				this.toTextBox,
				this.subjectLabel,
				this.subjectTextBox,
				this.messageLabel,
				this.messageTextBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TellAFriendForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Tell a Friend";
			this.ResumeLayout(false);
		}
		#endregion

		private void sendButton_Click(object sender, System.EventArgs e)
		{
			// Only the address is trimmed; the subject and message are sent as typed.
			MainWindow.AlbumManager.TellAFriend(mAlbum, toTextBox.Text.Trim(), subjectTextBox.Text, messageTextBox.Text);
		}
	}
}
