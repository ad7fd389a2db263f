namespace velvetia.client {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	
	using bedrock.util;

	/// <summary>
	/// A form that appears while importing image into an album. Provides a progess bar
	/// and the option for the user to cancel the import.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/ImageImportForm.cs,v 1.2 2003/04/13 00:05:24 cvsuser Exp $")]
	public class ImageImportForm : Form	
	{		
		private ProgressBar ImportProgressBar;
		private Label ImportLabel;
		private Button CancelImportButton;		
		private bool mCancelled;
		private int mStep;
		private int factor = 100;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Initializes a new instance of ImageImportForm
		/// </summary>
		/// <param name="range">The number of images to import. Used to set 
		/// the value of the progress bar.</param>
		public ImageImportForm(int range)
		{
			InitializeComponent();

			Cancelled = false;
			// The bar counts in hundredths of an image, so Maximum is range times factor. For
			// example, 5 images give a Maximum of 500.
			ImportProgressBar.Maximum = range * factor;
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
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ImportProgressBar = new System.Windows.Forms.ProgressBar();
			this.CancelImportButton = new System.Windows.Forms.Button();
			this.ImportLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// ImportProgressBar
			// 
			this.ImportProgressBar.Location = new System.Drawing.Point(8, 40);
			this.ImportProgressBar.Name = "ImportProgressBar";
			this.ImportProgressBar.Size = new System.Drawing.Size(312, 23);
			this.ImportProgressBar.TabIndex = 0;
			// 
			// CancelImportButton
			// 
			this.CancelImportButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.CancelImportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.CancelImportButton.Location = new System.Drawing.Point(328, 40);
			this.CancelImportButton.Name = "CancelImportButton";
			this.CancelImportButton.Size = new System.Drawing.Size(80, 23);
			this.CancelImportButton.TabIndex = 1;
			this.CancelImportButton.Text = "Cancel";
			this.CancelImportButton.Click += new System.EventHandler(this.CancelImportButton_Click);
			// 
			// ImportLabel
			// 
			this.ImportLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ImportLabel.Location = new System.Drawing.Point(16, 8);
			this.ImportLabel.Name = "ImportLabel";
			this.ImportLabel.Size = new System.Drawing.Size(392, 23);
			this.ImportLabel.TabIndex = 2;
			// 
			// ImageImportForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.CancelImportButton;
			this.ClientSize = new System.Drawing.Size(418, 72);
			this.Controls.Add(this.ImportLabel);
			this.Controls.Add(this.CancelImportButton);
			this.Controls.Add(this.ImportProgressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImageImportForm";
			this.Text = "VelveTia: Importing Pictures";
			this.Load += new System.EventHandler(this.ImageImportForm_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Indicates whether the user canceled the import. The import thread
		/// should check this periodically to see if it should terminate.
		/// </summary>
		public bool Cancelled
		{
			get	
			{ 
				return mCancelled; 
			}
		
			set 
			{ 
				mCancelled = value; 
			}
		}
		
		private void ReplaceButton_Click(object sender, System.EventArgs e)
		{
			
		}

		private void CancelImportButton_Click(object sender, System.EventArgs e)
		{
			// When the form is shown with ShowDialog, the button's DialogResult also closes it.
			// The import loop must still read this flag to stop.
			Cancelled = true;
		}

		private void SkipButton_Click(object sender, System.EventArgs e)
		{
			
		}

		/// <summary>
		/// The message displayed in the form. Typically describes the current
		/// state of the import.
		/// </summary>
		public string Message
		{
			get
			{
				return ImportLabel.Text;
			}

			set
			{
				ImportLabel.Text = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The Step is an incrementing value that represents the progress
		/// of the import though the range of images.
		/// </summary>
		public int Step
		{
			get
			{
				return mStep;
			}

			set
			{
				// ProgressBar throws ArgumentOutOfRangeException for a value outside 0..Maximum,
				// so Step must stay between 0 and the range passed to the constructor. For
				// example, Step 3 of 5 shows 300 of 500.
				mStep = value;
				// we don't want to display to the user every step, so
				// we will increment 100 times for every step we take.
				ImportProgressBar.Value = mStep * factor;
				ImportProgressBar.Invalidate();
			}
		}

		private void ImageImportForm_Load(object sender, System.EventArgs e)
		{
			// The centre uses only the width and height of the screen under the form, with the
			// client size of the form.
			Rectangle bounds = Screen.GetBounds(Bounds);
			// center the window
			int x = bounds.Width/2 - ClientRectangle.Width/2;
			int y = bounds.Height/2 - ClientRectangle.Height/2;
			Location = new Point(x, y);
		}
	}
}
