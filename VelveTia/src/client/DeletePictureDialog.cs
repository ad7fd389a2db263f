/*
 * A fixed modal dialog that shows the given message and reports the choice only through
 * DialogResult: Delete gives Yes, Always Delete gives OK, and Cancel or Esc gives Cancel. Enter
 * presses Delete.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// Asks before pictures are deleted: Yes deletes them, OK deletes them and stops asking,
	/// Cancel keeps them.
	/// </summary>
	[RCS("$Header$")]
	public class DeletePictureDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button deleteButton;
		private System.Windows.Forms.Button alwaysButton;
		private System.Windows.Forms.Button cancelButton;

		public DeletePictureDialog(string message)
		{
			InitializeComponent();
			messageLabel.Text = message;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.deleteButton = new System.Windows.Forms.Button();
			this.alwaysButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(16, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(320, 48);
			this.messageLabel.TabIndex = 9;
			// 
			// deleteButton
			// 
			this.deleteButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.deleteButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.deleteButton.Location = new System.Drawing.Point(80, 72);
			this.deleteButton.Name = "deleteButton";
			this.deleteButton.Size = new System.Drawing.Size(75, 23);
			this.deleteButton.TabIndex = 10;
			this.deleteButton.Text = "Delete";
			// 
			// alwaysButton
			// 
			this.alwaysButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.alwaysButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.alwaysButton.Location = new System.Drawing.Point(163, 72);
			this.alwaysButton.Name = "alwaysButton";
			this.alwaysButton.Size = new System.Drawing.Size(98, 23);
			this.alwaysButton.TabIndex = 11;
			this.alwaysButton.Text = "Always Delete";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(269, 72);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 12;
			this.cancelButton.Text = "Cancel";
			// 
			// DeletePictureDialog
			// 
			this.AcceptButton = this.deleteButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(352, 106);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.deleteButton,
				this.alwaysButton,
				this.cancelButton,
				this.messageLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeletePictureDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Delete Pictures";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
