/*
 * A modal dialog that shows the given comment in a multi-line box under the given title, and gives
 * back whatever the box holds through Comment.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// Edits the signed-on user's comment on an album.
	/// </summary>
	[RCS("$Header$")]
	public class CommentEditorForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label commentLabel;
		private System.Windows.Forms.TextBox commentTextBox;

		public CommentEditorForm(string title, string comment)
		{
			InitializeComponent();
			Text = title;
			commentTextBox.Text = comment;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.commentLabel = new System.Windows.Forms.Label();
			this.commentTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// commentLabel
			// 
			this.commentLabel.Location = new System.Drawing.Point(16, 16);
			this.commentLabel.Name = "commentLabel";
			this.commentLabel.Size = new System.Drawing.Size(96, 20);
			this.commentLabel.Text = "Comment:";
			// 
			// commentTextBox
			// 
			this.commentTextBox.Location = new System.Drawing.Point(120, 16);
			this.commentTextBox.Multiline = true;
			this.commentTextBox.Name = "commentTextBox";
			this.commentTextBox.Size = new System.Drawing.Size(216, 100);
			this.commentTextBox.TabIndex = 0;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(186, 126);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.TabIndex = 10;
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(269, 126);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 11;
			this.cancelButton.Text = "Cancel";
			// 
			// CommentEditorForm
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 160);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.okButton,
				this.cancelButton,
				this.commentLabel,
				this.commentTextBox});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CommentEditorForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "";
			this.ResumeLayout(false);
		}
		#endregion

		public string Comment
		{
			// This reads the box at the moment it is called, so it also returns edited text after
			// Cancel; only DialogResult tells the two apart.
			get { return commentTextBox.Text; }
		}
	}
}
