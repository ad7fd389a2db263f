namespace velvetia.client
{
	using System;
	using System.Text;
	using System.Windows.Forms;
	using bedrock.util;
	using jabber.client;

	/// <summary>
	/// The XML console: every stanza the jabber client reads or writes, kept from the start and
	/// shown on demand (Ctrl+? or a click on the version label).
	/// </summary>
	[RCS("$Header$")]
	public class DebugXML : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox xmlTextBox;
		private static DebugXML mInstance;
		private StringBuilder mLog = new StringBuilder();

		public static void Instantiate(JabberClient jc)
		{
			mInstance = new DebugXML();
			jc.OnReadText += new bedrock.TextHandler(mInstance.ReadText);
			jc.OnWriteText += new bedrock.TextHandler(mInstance.WriteText);
		}

		public static DebugXML Instance()
		{
			return mInstance;
		}

		private DebugXML()
		{
			InitializeComponent();
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.xmlTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// xmlTextBox
			// 
			this.xmlTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xmlTextBox.Multiline = true;
			this.xmlTextBox.Name = "xmlTextBox";
			this.xmlTextBox.ReadOnly = true;
			this.xmlTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.xmlTextBox.TabIndex = 0;
			// 
			// DebugXML
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(560, 400);
			this.Controls.Add(this.xmlTextBox);
			this.Name = "DebugXML";
			this.Text = "VelveTia XML";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.DebugXML_Closing);
			this.VisibleChanged += new System.EventHandler(this.DebugXML_VisibleChanged);
			this.ResumeLayout(false);
		}
		#endregion

		private void ReadText(object sender, string text)
		{
			Append("RECV: " + text + "\r\n");
		}

		private void WriteText(object sender, string text)
		{
			Append("SEND: " + text + "\r\n");
		}

		// The text box only gets the log while it is shown; a long one is slow to add to.
		private void Append(string line)
		{
			mLog.Append(line);
			if (Visible)
				xmlTextBox.AppendText(line);
		}

		private void DebugXML_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible)
				xmlTextBox.Text = mLog.ToString();
		}

		// Closing only hides the console, so it keeps logging.
		private void DebugXML_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
