/*
 * Shows a fixed-size dialog with the program name, a short description, and the version number and
 * date taken from StartupForm. Instance hands out one shared window.
 */
namespace velvetia.client
{
	using System;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>The About window: the program and its version.</summary>
	[RCS("$Header$")]
	public class AboutBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label aboutLabel;
		private System.Windows.Forms.Button okButton;
		private static AboutBox mInstance;

		public static AboutBox Instance()
		{
			// A disposed form can't be shown again, so a new one replaces it on the next call.
			if (mInstance == null || mInstance.IsDisposed)
				mInstance = new AboutBox();
			return mInstance;
		}

		private AboutBox()
		{
			InitializeComponent();
			aboutLabel.Text = "VelveTia\nShare photo albums with your friends.\n\nVersion " + StartupForm.thisVersion + " - " + StartupForm.thisVersionDate;
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.aboutLabel = new System.Windows.Forms.Label();
			this.okButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// aboutLabel
			// 
			this.aboutLabel.Location = new System.Drawing.Point(16, 16);
			this.aboutLabel.Name = "aboutLabel";
			this.aboutLabel.Size = new System.Drawing.Size(264, 80);
			this.aboutLabel.TabIndex = 1;
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.okButton.Location = new System.Drawing.Point(205, 104);
			this.okButton.Name = "okButton";
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// AboutBox
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(296, 138);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.okButton, this.aboutLabel });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "AboutBox";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About VelveTia";
			this.ResumeLayout(false);
		}
		#endregion

		private void okButton_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
