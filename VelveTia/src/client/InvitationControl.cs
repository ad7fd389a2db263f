/*
 * Shows an album invitation over a diagonal gradient with a centred image, and lets the user
 * accept or decline it. Album must be set before either button is pressed. Accept goes through
 * MainWindow.AlbumManager, first marking the owner as always accepted if the box is checked.
 * Decline sends a leave request to the album owner and calls LeaveAlbum when the reply arrives.
 * Text reads and writes the message label.
 */
namespace velvetia.client {
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Windows.Forms;
	
	using velvetia.protocol;
	
	using jabber;
	using jabber.protocol.client;
	using jabber.connection;
	
	using velvetia.util;
	using bedrock.util;

	/// <summary>
	/// User control used to display the interface for accepting an album
	/// invitation.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/InvitationControl.cs,v 1.6 2003/04/30 02:30:41 cvsuser Exp $")]
	public class InvitationControl : AlbumViewType
	{
		private Button AcceptButton;
		private Button DeclineButton;
		private Label messageLabel;
		private CheckBox alwaysAcceptCheckBox;
		private AlbumElement mAlbum;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Initializes a new instance of InvitationControl.
		/// </summary>
		public InvitationControl()
		{
			InitializeComponent();

			// Double buffering with all painting in OnPaint keeps the full-surface repaint from
			// flickering.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AcceptButton = new System.Windows.Forms.Button();
			this.DeclineButton = new System.Windows.Forms.Button();
			this.messageLabel = new System.Windows.Forms.Label();
			this.alwaysAcceptCheckBox = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// AcceptButton
			// 
			this.AcceptButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.AcceptButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.AcceptButton.Location = new System.Drawing.Point(344, 368);
			this.AcceptButton.Name = "AcceptButton";
			this.AcceptButton.Size = new System.Drawing.Size(75, 24);
			this.AcceptButton.TabIndex = 0;
			this.AcceptButton.Tag = "JOIN";
			this.AcceptButton.Text = "Accept";
			this.AcceptButton.Click += new System.EventHandler(this.AcceptButton_Click);
			// 
			// DeclineButton
			// 
			this.DeclineButton.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.DeclineButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.DeclineButton.Location = new System.Drawing.Point(432, 368);
			this.DeclineButton.Name = "DeclineButton";
			this.DeclineButton.Size = new System.Drawing.Size(75, 24);
			this.DeclineButton.TabIndex = 1;
			this.DeclineButton.Tag = "LEAVE";
			this.DeclineButton.Text = "Decline";
			this.DeclineButton.Click += new System.EventHandler(this.DeclineButton_Click);
			// 
			// messageLabel
			// 
			this.messageLabel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.messageLabel.BackColor = System.Drawing.Color.Transparent;
			this.messageLabel.Font = new System.Drawing.Font("Arial", 14.25F, (System.Drawing.FontStyle)System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.messageLabel.ForeColor = System.Drawing.SystemColors.ControlLight;
			this.messageLabel.Location = new System.Drawing.Point(40, 40);
			this.messageLabel.Name = "messageLabel";
			this.messageLabel.Size = new System.Drawing.Size(464, 96);
			this.messageLabel.TabIndex = 2;
			this.messageLabel.Text = "You have been invited to share \"<album>\" by <owner>";
			this.messageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// alwaysAcceptCheckBox
			// 
			this.alwaysAcceptCheckBox.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.alwaysAcceptCheckBox.BackColor = System.Drawing.Color.Transparent;
			this.alwaysAcceptCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.alwaysAcceptCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, (System.Drawing.FontStyle)System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.alwaysAcceptCheckBox.Location = new System.Drawing.Point(32, 376);
			this.alwaysAcceptCheckBox.Name = "alwaysAcceptCheckBox";
			this.alwaysAcceptCheckBox.Size = new System.Drawing.Size(216, 16);
			this.alwaysAcceptCheckBox.TabIndex = 3;
			this.alwaysAcceptCheckBox.Text = "Always Accept From This User";
			// 
			// InvitationControl
			// 
			this.Controls.Add(this.alwaysAcceptCheckBox);
			this.Controls.Add(this.messageLabel);
			this.Controls.Add(this.DeclineButton);
			this.Controls.Add(this.AcceptButton);
			this.Name = "InvitationControl";
			this.Size = new System.Drawing.Size(552, 416);
			this.Resize += new System.EventHandler(this.InvitationControl_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{			
			Rectangle paintbounds = new Rectangle(Point.Empty, Size);
			using (Brush brush = new LinearGradientBrush(paintbounds, Color.DimGray, Color.LightGray, LinearGradientMode.ForwardDiagonal))			
			{
				e.Graphics.FillRectangle(brush, paintbounds);
			}
						
			// The image is loaded on each paint and centred: on a 552x416 control a 100x80 image
			// is drawn at (226,168).
			Bitmap bmp = IO.ResourceBitmapNamed("img.Invitation.png");
			e.Graphics.DrawImage(bmp, new Point(paintbounds.Width/2 - bmp.Width/2, paintbounds.Height/2 - bmp.Height/2));
		}
		
		private void AcceptButton_Click(object sender, System.EventArgs e)
		{	
			if (alwaysAcceptCheckBox.Checked) {
				MainWindow.AlbumManager.SetAlwaysAcceptForUser(Album.Owner, true);
			}
			MainWindow.AlbumManager.AcceptInvitation(Album);
		}
		
		/// <summary>
		/// Runs when the leave IQ completes; the reply is not examined before leaving the album.
		/// </summary>
		private void LeftAlbumCallback(object sender, IQ i, object data)
		{
			AlbumElement ael = data as AlbumElement;
			MainWindow.AlbumManager.LeaveAlbum(Album);				
		}

		private void DeclineButton_Click(object sender, System.EventArgs e)
		{
			AlbumIQ iq = AlbumIQ.LeaveIQ(MainWindow.JabberClient, Album.Owner, Album.AlbumName);
			// Album is passed as the callback's data argument.
			MainWindow.JabberClient.Tracker.BeginIQ(iq, new IqCB(LeftAlbumCallback), Album);
		}

		private void InvitationControl_Resize(object sender, System.EventArgs e)
		{
			// Repaints everything, since the gradient and image position depend on size.
			Invalidate();	
		}

		public AlbumElement Album
		{
			get 
			{
				return mAlbum;
			}
			
			set 
			{
				mAlbum = value;
			}
		}
		
		/// <summary>
		/// Replaces the label's whole text, including its placeholder default.
		/// </summary>
		public override string Text 
		{
			get 
			{
				return this.messageLabel.Text;
			}
			
			set 
			{
				this.messageLabel.Text = value;
			}
		}
	}
}
