using System;
using System.Drawing;
using System.Windows.Forms;

namespace velvetia.screensaver
{
	/// <summary>
	/// Settings dialog shown for "/c" or an unknown switch; its only job is to start the photo
	/// application.
	/// </summary>
	public class Options : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button startVelvetiaButton;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Options()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.startVelvetiaButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// startVelvetiaButton
			// 
			this.startVelvetiaButton.Location = new System.Drawing.Point(72, 48);
			this.startVelvetiaButton.Name = "startVelvetiaButton";
			this.startVelvetiaButton.Size = new System.Drawing.Size(200, 23);
			this.startVelvetiaButton.TabIndex = 0;
			this.startVelvetiaButton.Text = "Start Velvetia, pick an album";
			this.startVelvetiaButton.Click += new System.EventHandler(this.startVelvetiaButton_Click);
			// 
			// Options
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 126);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.startVelvetiaButton});
			this.Name = "Options";
			this.Text = "Options";
			this.ResumeLayout(false);

		}
		#endregion

		private void startVelvetiaButton_Click(object sender, System.EventArgs e)
		{
			// Hands the "velvetia:" URI to the shell, so the app registered for that scheme opens;
			// this dialog itself stores no album choice.
			System.Diagnostics.Process.Start("velvetia:");
		}
	}
}
