/*
 * A fixed modal dialog that shows the given message and reports the choice only through
 * DialogResult: Replace gives Yes, Keep Both gives OK, and Skip or Esc gives Cancel. Enter presses
 * Replace.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// Asks what to do with a picture whose name is taken in the album: Yes replaces the old
	/// one, OK keeps both under a new name, Cancel skips it.
	/// </summary>
	[RCS("$Header$")]
	public class ReplaceSkipDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label messageLabel;
		private System.Windows.Forms.Button replaceButton;
		private System.Windows.Forms.Button keepBothButton;
		private System.Windows.Forms.Button skipButton;

		public ReplaceSkipDialog(string message)
		{
			InitializeComponent();
			messageLabel.Text = message;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.messageLabel = new System.Windows.Forms.Label();
			this.replaceButton = new System.Windows.Forms.Button();
			this.keepBothButton = new System.Windows.Forms.Button();
			this.skipButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageLabel
			// 
			this.messageLabel.Location = new System.Drawing.Point(16, 16);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(320, 48);
			this.messageLabel.TabIndex = 9;
			// 
			// replaceButton
			// 
			this.replaceButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
			this.replaceButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.replaceButton.Location = new System.Drawing.Point(103, 72);
			this.replaceButton.Name = "replaceButton";
			this.replaceButton.Size = new System.Drawing.Size(75, 23);
			this.replaceButton.TabIndex = 10;
			this.replaceButton.Text = "Replace";
			// 
			// keepBothButton
			// 
			this.keepBothButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.keepBothButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.keepBothButton.Location = new System.Drawing.Point(186, 72);
			this.keepBothButton.Name = "keepBothButton";
			this.keepBothButton.Size = new System.Drawing.Size(75, 23);
			this.keepBothButton.TabIndex = 11;
			this.keepBothButton.Text = "Keep Both";
			// 
			// skipButton
			// 
			this.skipButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.skipButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.skipButton.Location = new System.Drawing.Point(269, 72);
			this.skipButton.Name = "skipButton";
			this.skipButton.Size = new System.Drawing.Size(75, 23);
			this.skipButton.TabIndex = 12;
			this.skipButton.Text = "Skip";
			// 
			// ReplaceSkipDialog
			// 
			this.AcceptButton = this.replaceButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.skipButton;
			this.ClientSize = new System.Drawing.Size(352, 106);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.replaceButton,
				this.keepBothButton,
				this.skipButton,
				this.messageLabel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReplaceSkipDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Import Picture";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
