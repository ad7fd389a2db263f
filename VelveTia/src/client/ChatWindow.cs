/*
 * Keeps at most one chat form per username in a static table. Typed text is sent as a message to
 * user@server and echoed into the history. Other code adds incoming lines through AppendMessage,
 * and the timestamp switch is shared by every window.
 */
namespace velvetia.client
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using bedrock.util;
	using jabber.client;
	using velvetia.util;

	/// <summary>
	/// A chat with one user: what either side says, with the time when ShowTimeStamp is on; a
	/// message coming in plays the chat sound.
	/// </summary>
	[RCS("$Header$")]
	public class ChatWindow : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox historyTextBox;
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.Button sendButton;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Keyed by username; a disposed window is replaced on the next GetWindow call.
		/// </summary>
		private static Hashtable mWindows = new Hashtable();
		/// <summary>
		/// Read once from the registry. Because it is static, a change affects lines appended
		/// afterwards in every window.
		/// </summary>
		private static bool mShowTimeStamp = IO.GetRegBool("ChatShowTimeStamp");
		private JabberClient mJabberClient;
		private string mUser;

		public static bool ShowTimeStamp
		{
			get { return mShowTimeStamp; }
			set { mShowTimeStamp = value; }
		}

		/// <summary>The open chat with that user, or a new one.</summary>
		public static ChatWindow GetWindow(JabberClient jc, string user)
		{
			ChatWindow cw = (ChatWindow)mWindows[user];
			if (cw == null || cw.IsDisposed)
				mWindows[user] = cw = new ChatWindow(jc, user);
			return cw;
		}

		private ChatWindow(JabberClient jc, string user)
		{
			InitializeComponent();
			mJabberClient = jc;
			mUser = user;
			this.Text = "VelveTia Chat: " + user;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if ( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.historyTextBox = new System.Windows.Forms.RichTextBox();
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.sendButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// historyTextBox
			// 
			this.historyTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.historyTextBox.Location = new System.Drawing.Point(8, 8);
			this.historyTextBox.Name = "historyTextBox";
			this.historyTextBox.ReadOnly = true;
			this.historyTextBox.Size = new System.Drawing.Size(336, 200);
			this.historyTextBox.TabIndex = 2;
			this.historyTextBox.Text = "";
			// 
			// messageTextBox
			// 
			this.messageTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.messageTextBox.Location = new System.Drawing.Point(8, 216);
			this.messageTextBox.Name = "messageTextBox";
			this.messageTextBox.Size = new System.Drawing.Size(256, 20);
			this.messageTextBox.TabIndex = 0;
			this.messageTextBox.Text = "";
			// 
			// sendButton
			// 
			this.sendButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.sendButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.sendButton.Location = new System.Drawing.Point(272, 214);
			this.sendButton.Name = "sendButton";
			this.sendButton.TabIndex = 1;
			this.sendButton.Text = "Send";
			this.sendButton.Click += new System.EventHandler(this.sendButton_Click);
			// 
			// ChatWindow
			// 
			this.AcceptButton = this.sendButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(352, 246);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.sendButton,
																		  this.messageTextBox,
																		  this.historyTextBox});
			this.Name = "ChatWindow";
			this.ResumeLayout(false);
		}
		#endregion

		private void sendButton_Click(object sender, System.EventArgs e)
		{
			string text = messageTextBox.Text;
			// Empty text is not sent, but whitespace-only text is.
			if (text.Length == 0)
				return;
			mJabberClient.Message(mUser + "@" + mJabberClient.Server, text);
			AppendMessage(mJabberClient.User, text);
			messageTextBox.Text = "";
		}

		public void AppendMessage(string fromUser, string body)
		{
			string stamp = mShowTimeStamp ? "[" + DateTime.Now.ToShortTimeString() + "] " : "";
			historyTextBox.AppendText(stamp + fromUser + ": " + body + "\n");
			// The sound plays only when the sender differs from the client's own user, so echoes
			// of sent text stay silent.
			if (!fromUser.Equals(mJabberClient.User))
				IO.PlayRegSound("ChatSound", "tabla01.wav");
		}
	}
}
