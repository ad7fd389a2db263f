/*
 * A resizable window with a read-only rich text box filling it. The box loads the named RTF
 * resource from the running assembly under the given title.
 */
namespace velvetia.client
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>Shows an RTF document that VelveTia carries, such as the release notes.</summary>
	[RCS("$Header$")]
	public class RichTextForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox richTextBox;

		public RichTextForm(string title, string resourceName)
		{
			InitializeComponent();
			Text = title;
			// The resource name must match an embedded resource of this assembly exactly.
			richTextBox.LoadFile(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName), RichTextBoxStreamType.RichText);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.richTextBox = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// richTextBox
			// 
			this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox.Name = "richTextBox";
			this.richTextBox.ReadOnly = true;
			this.richTextBox.TabIndex = 0;
			this.richTextBox.Text = "";
			// 
			// RichTextForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(480, 400);
			this.Controls.Add(this.richTextBox);
			this.Name = "RichTextForm";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
