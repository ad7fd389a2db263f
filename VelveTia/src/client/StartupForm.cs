/*
 * Runs the login and registration window that starts the program and owns the Jabber connection.
 * The constructor loads saved settings through IO and picks register or login mode. Load resolves
 * a host name; DnsDone hands off to Launch on the UI thread, which either opens an offline
 * MainWindow or fetches a line holding the external address, firewall status and latest version.
 * Http_FileComplete then checks for an upgrade and calls ConnectToJabberServer. OnLoginRequired
 * calls Login, and OnAuthenticate creates and shows MainWindow. A disconnect starts a timer that
 * calls Reconnect, which repeats the address fetch with mReconnecting set.
 */
#region imports
using System;
using System.IO; 
using System.Net;
using System.Threading; 
using System.Diagnostics;
using System.Drawing;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;

using jabber;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client; 
using jabber.protocol.iq;
using jabber.connection; 

using velvetia.util;
using velvetia.http;
using velvetia.protocol;
#endregion

namespace velvetia.client
{
	/// <summary>
	/// Summary description for StartupForm.
	/// </summary>
	[bedrock.util.RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/StartupForm.cs,v 1.60 2003/05/17 01:46:44 jdoe Exp $")]
	public class StartupForm : System.Windows.Forms.Form
	{
		#region ridiculously important constants
		public static string thisVersion = "1.2.2";
		public static string thisVersionDate = "May 16, 2003";
		/// <summary>
		/// Message sent to an already running instance when there is no argument to forward;
		/// RemoteClientMessage compares against it to bring the main window forward.
		/// </summary>
		private const String OPENMSG = "OPEN";
		#endregion

		#region form related junk
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox password2;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.Label lastnameLabel;
		private System.Windows.Forms.Label firstnameLabel;
		private System.Windows.Forms.TextBox email;
		private System.Windows.Forms.TextBox lastname;
		private System.Windows.Forms.TextBox firstname;
		private System.Windows.Forms.Label passwordLabel;
		private System.Windows.Forms.Label usernameLabel;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.CheckBox autoLoginCheckBox;
		private System.Windows.Forms.Button loginButton;
		private System.Windows.Forms.CheckBox savePasswordCheckBox;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.LinkLabel getUsernameLinkLabel;
		private System.Windows.Forms.Label versionLabel;
		private System.Windows.Forms.Label password2Label;
		private System.Windows.Forms.LinkLabel forgotPasswordLinkLabel;

		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.LinkLabel privacyPolicyLink;
		private System.Windows.Forms.LinkLabel proxyConfigLink;

		private ErrorProvider errorProvider;

		private jabber.client.JabberClient jabberClient;
		#endregion

		#region notify icon related crap
		private JCMLib.NotifyIconEx notifyIcon;
		private System.Windows.Forms.ContextMenu notifyIconMenu;
		private System.Windows.Forms.MenuItem notifyIconShowMenuItem;
		private System.Windows.Forms.MenuItem notifyIconHideMenuItem;
		private System.Windows.Forms.MenuItem notifyIconHelpMenuItem;
		private System.Windows.Forms.MenuItem notifyIconAboutMenuItem;
		private System.Windows.Forms.MenuItem notifyIconExitMenuItem;
		#endregion

		#region more crap
		/// <summary>
		/// Receives strings sent by later instances and passes each one to RemoteClientMessage.
		/// </summary>
		private RemoteServer mRemoteServer = null;
		/// <summary>
		/// Set by DnsDone when the host name fails to resolve; Launch then opens MainWindow offline
		/// and skips the HTTP and Jabber setup.
		/// </summary>
		private bool mNoServer = false;

		private bool mAutoLogin = false;
		private bool mSavePassword = false;
		private string mUsername;
		private string mPassword;

		/// <summary>
		/// Both patterns are built in the constructor and used only by loginButton_Click in
		/// register mode.
		/// </summary>
		private Regex mLegalUserName;
		private Regex mLegalEmailAddress;

		private HttpServer mHttpServer;
		private HttpClient mHttpClient;
		/// <summary>
		/// Kept as one delegate instance so GetExternalAddress can add it and Http_FileComplete can
		/// remove it, leaving one subscription per fetch.
		/// </summary>
		private ProgressHandler mFileComplete;

		private string mExternalIpAddr;
		private string mFirewallStatus;

		private MainWindow mMainWindow;
		/// <summary>
		/// Held until MainWindow exists, then passed to its constructor; RemoteClientMessage
		/// overwrites it if a message arrives before that.
		/// </summary>
		private string mCommandLineArg;
		#endregion crap

		private System.Windows.Forms.Timer mReconnectTimer;
		private MastHeadControl mastHeadControl;
		/// <summary>
		/// Seconds until the next reconnect attempt. OnDisconnect sets it to 5 and each failed
		/// fetch adds 5 while it is under 60, so the waits go 5, 10, 15 and so on up to 60.
		/// </summary>
		private int mAutoReconnect = 0;
		/// <summary>
		/// Set after a successful registration so the first OnAuthenticate sends the vCard built
		/// from the register-mode fields.
		/// </summary>
		private bool mJustRegistered = false;
		/// <summary>
		/// True from Reconnect until OnAuthenticate. While it is set, login happens without user
		/// input and errors are not reported through dialogs.
		/// </summary>
		private bool mReconnecting = false;

		private bool mIsInRegisterMode = true;
		/// <summary>
		/// Set while the connection is closed on purpose so OnDisconnect does not schedule a
		/// reconnect.
		/// </summary>
		private bool mLoggingOut = false;

		#region construct and destruct
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the designer layout. The Jabber client has AutoLogin off, so login only happens
		/// through Login, which OnLoginRequired triggers. loginButton starts disabled and is
		/// enabled once the server asks for a login.
		/// </summary>
		private void InitializeComponent()
		{ 
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager( typeof( StartupForm ) );
			this.password2Label = new System.Windows.Forms.Label();
			this.password2 = new System.Windows.Forms.TextBox();
			this.emailLabel = new System.Windows.Forms.Label();
			this.lastnameLabel = new System.Windows.Forms.Label();
			this.firstnameLabel = new System.Windows.Forms.Label();
			this.email = new System.Windows.Forms.TextBox();
			this.lastname = new System.Windows.Forms.TextBox();
			this.firstname = new System.Windows.Forms.TextBox();
			this.passwordLabel = new System.Windows.Forms.Label();
			this.usernameLabel = new System.Windows.Forms.Label();
			this.password = new System.Windows.Forms.TextBox();
			this.autoLoginCheckBox = new System.Windows.Forms.CheckBox();
			this.loginButton = new System.Windows.Forms.Button();
			this.savePasswordCheckBox = new System.Windows.Forms.CheckBox();
			this.forgotPasswordLinkLabel = new System.Windows.Forms.LinkLabel();
			this.username = new System.Windows.Forms.TextBox();
			this.getUsernameLinkLabel = new System.Windows.Forms.LinkLabel();
			this.versionLabel = new System.Windows.Forms.Label();
			this.jabberClient = new jabber.client.JabberClient( this.components );
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.helpButton = new System.Windows.Forms.Button();
			this.notifyIcon = new JCMLib.NotifyIconEx();
			this.notifyIconMenu = new System.Windows.Forms.ContextMenu();
			this.notifyIconShowMenuItem = new System.Windows.Forms.MenuItem();
			this.notifyIconHideMenuItem = new System.Windows.Forms.MenuItem();
			this.notifyIconHelpMenuItem = new System.Windows.Forms.MenuItem();
			this.notifyIconAboutMenuItem = new System.Windows.Forms.MenuItem();
			this.notifyIconExitMenuItem = new System.Windows.Forms.MenuItem();
			this.privacyPolicyLink = new System.Windows.Forms.LinkLabel();
			this.proxyConfigLink = new System.Windows.Forms.LinkLabel();
			this.mastHeadControl = new MastHeadControl();
			this.SuspendLayout();
			// 
			// password2Label
			// 
			this.password2Label.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.password2Label.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.password2Label.ForeColor = System.Drawing.Color.White;
			this.password2Label.Location = new System.Drawing.Point( 16, 264 );
			this.password2Label.Name = "password2Label";
			this.password2Label.Size = new System.Drawing.Size( 176, 16 );
			this.password2Label.TabIndex = 24;
			this.password2Label.Text = "Retype Password";
			this.password2Label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// password2
			// 
			this.password2.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.password2.Location = new System.Drawing.Point( 14, 282 );
			this.password2.Name = "password2";
			this.password2.PasswordChar = '*';
			this.password2.Size = new System.Drawing.Size( 176, 21 );
			this.password2.TabIndex = 3;
			this.password2.Text = "";
			// 
			// emailLabel
			// 
			this.emailLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.emailLabel.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.emailLabel.ForeColor = System.Drawing.Color.White;
			this.emailLabel.Location = new System.Drawing.Point( 16, 384 );
			this.emailLabel.Name = "emailLabel";
			this.emailLabel.Size = new System.Drawing.Size( 168, 16 );
			this.emailLabel.TabIndex = 23;
			this.emailLabel.Text = "E-Mail Address";
			this.emailLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lastnameLabel
			// 
			this.lastnameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lastnameLabel.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.lastnameLabel.ForeColor = System.Drawing.Color.White;
			this.lastnameLabel.Location = new System.Drawing.Point( 16, 344 );
			this.lastnameLabel.Name = "lastnameLabel";
			this.lastnameLabel.Size = new System.Drawing.Size( 176, 16 );
			this.lastnameLabel.TabIndex = 22;
			this.lastnameLabel.Text = "Last Name";
			this.lastnameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// firstnameLabel
			// 
			this.firstnameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.firstnameLabel.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.firstnameLabel.ForeColor = System.Drawing.Color.White;
			this.firstnameLabel.Location = new System.Drawing.Point( 16, 304 );
			this.firstnameLabel.Name = "firstnameLabel";
			this.firstnameLabel.Size = new System.Drawing.Size( 176, 16 );
			this.firstnameLabel.TabIndex = 21;
			this.firstnameLabel.Text = "First Name";
			this.firstnameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// email
			// 
			this.email.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.email.Location = new System.Drawing.Point( 14, 400 );
			this.email.Name = "email";
			this.email.Size = new System.Drawing.Size( 176, 21 );
			this.email.TabIndex = 6;
			this.email.Text = "";
			// 
			// lastname
			// 
			this.lastname.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.lastname.Location = new System.Drawing.Point( 14, 361 );
			this.lastname.Name = "lastname";
			this.lastname.Size = new System.Drawing.Size( 176, 21 );
			this.lastname.TabIndex = 5;
			this.lastname.Text = "";
			// 
			// firstname
			// 
			this.firstname.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.firstname.Location = new System.Drawing.Point( 14, 321 );
			this.firstname.MaxLength = 64;
			this.firstname.Name = "firstname";
			this.firstname.Size = new System.Drawing.Size( 176, 21 );
			this.firstname.TabIndex = 4;
			this.firstname.Text = "";
			// 
			// passwordLabel
			// 
			this.passwordLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.passwordLabel.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.passwordLabel.ForeColor = System.Drawing.Color.White;
			this.passwordLabel.Location = new System.Drawing.Point( 16, 200 );
			this.passwordLabel.Name = "passwordLabel";
			this.passwordLabel.Size = new System.Drawing.Size( 168, 16 );
			this.passwordLabel.TabIndex = 18;
			this.passwordLabel.Text = "Password";
			this.passwordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// usernameLabel
			// 
			this.usernameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.usernameLabel.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.usernameLabel.ForeColor = System.Drawing.Color.White;
			this.usernameLabel.Location = new System.Drawing.Point( 16, 144 );
			this.usernameLabel.Name = "usernameLabel";
			this.usernameLabel.Size = new System.Drawing.Size( 168, 16 );
			this.usernameLabel.TabIndex = 15;
			this.usernameLabel.Text = "Username";
			this.usernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// password
			// 
			this.password.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.password.Location = new System.Drawing.Point( 14, 218 );
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size( 176, 21 );
			this.password.TabIndex = 1;
			this.password.Text = "";
			// 
			// autoLoginCheckBox
			// 
			this.autoLoginCheckBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) );
			this.autoLoginCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.autoLoginCheckBox.Font = new System.Drawing.Font( "Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.autoLoginCheckBox.ForeColor = System.Drawing.Color.White;
			this.autoLoginCheckBox.Location = new System.Drawing.Point( 121, 448 );
			this.autoLoginCheckBox.Name = "autoLoginCheckBox";
			this.autoLoginCheckBox.Size = new System.Drawing.Size( 80, 16 );
			this.autoLoginCheckBox.TabIndex = 9;
			this.autoLoginCheckBox.Text = "Auto-Login";
			// 
			// loginButton
			// 
			this.loginButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) );
			this.loginButton.Enabled = false;
			this.loginButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.loginButton.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.loginButton.Location = new System.Drawing.Point( 130, 472 );
			this.loginButton.Name = "loginButton";
			this.loginButton.Size = new System.Drawing.Size( 65, 23 );
			this.loginButton.TabIndex = 3;
			this.loginButton.Text = "Sign On";
			this.loginButton.Click += new System.EventHandler( this.loginButton_Click );
			// 
			// savePasswordCheckBox
			// 
			this.savePasswordCheckBox.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) );
			this.savePasswordCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.savePasswordCheckBox.Font = new System.Drawing.Font( "Arial", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.savePasswordCheckBox.ForeColor = System.Drawing.Color.White;
			this.savePasswordCheckBox.Location = new System.Drawing.Point( 14, 448 );
			this.savePasswordCheckBox.Name = "savePasswordCheckBox";
			this.savePasswordCheckBox.Size = new System.Drawing.Size( 104, 16 );
			this.savePasswordCheckBox.TabIndex = 8;
			this.savePasswordCheckBox.Text = "Save Password";
			this.savePasswordCheckBox.CheckedChanged += new System.EventHandler( this.savePasswordCheckBox_CheckedChanged );
			// 
			// forgotPasswordLinkLabel
			// 
			this.forgotPasswordLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.forgotPasswordLinkLabel.Location = new System.Drawing.Point( 14, 241 );
			this.forgotPasswordLinkLabel.Name = "forgotPasswordLinkLabel";
			this.forgotPasswordLinkLabel.Size = new System.Drawing.Size( 100, 16 );
			this.forgotPasswordLinkLabel.TabIndex = 9999;
			this.forgotPasswordLinkLabel.TabStop = true;
			this.forgotPasswordLinkLabel.Text = "Forgot Password?";
			this.forgotPasswordLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.forgotPasswdLinkLabel_LinkClicked );
			// 
			// username
			// 
			this.username.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.username.Location = new System.Drawing.Point( 14, 160 );
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size( 176, 21 );
			this.username.TabIndex = 0;
			this.username.Text = "";
			// 
			// getUsernameLinkLabel
			// 
			this.getUsernameLinkLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.getUsernameLinkLabel.LinkColor = System.Drawing.Color.Blue;
			this.getUsernameLinkLabel.Location = new System.Drawing.Point( 14, 184 );
			this.getUsernameLinkLabel.Name = "getUsernameLinkLabel";
			this.getUsernameLinkLabel.Size = new System.Drawing.Size( 167, 16 );
			this.getUsernameLinkLabel.TabIndex = 9999;
			this.getUsernameLinkLabel.TabStop = true;
			this.getUsernameLinkLabel.Text = "Get a Username";
			this.getUsernameLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.getUsernameLinkLabel_LinkClicked );
			// 
			// versionLabel
			// 
			this.versionLabel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.versionLabel.Font = new System.Drawing.Font( "Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.versionLabel.ForeColor = System.Drawing.Color.White;
			this.versionLabel.Location = new System.Drawing.Point( 0, 506 );
			this.versionLabel.Name = "versionLabel";
			this.versionLabel.Size = new System.Drawing.Size( 206, 10 );
			this.versionLabel.TabIndex = 9999;
			this.versionLabel.Text = "Version";
			this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.versionLabel.Click += new System.EventHandler( this.versionLabel_Click );
			// 
			// jabberClient
			// 
			this.jabberClient.AutoAgents = false;
			this.jabberClient.AutoLogin = false;
			this.jabberClient.AutoPresence = false;
			this.jabberClient.AutoReconnect = -1F;
			this.jabberClient.AutoRoster = false;
			this.jabberClient.InvokeControl = this;
			this.jabberClient.Password = "";
			this.jabberClient.Resource = "VelveTiaXP";
			this.jabberClient.Server = "users.snapshare.example";
			this.jabberClient.User = "";
			this.jabberClient.OnAuthError += new jabber.client.IQHandler( this.jabberClient_OnAuthError );
			this.jabberClient.OnRegisterInfo += new jabber.client.IQHandler( this.jabberClient_OnRegInfo );
			this.jabberClient.OnAuthenticate += new bedrock.ObjectHandler( this.jabberClient_OnAuthenticate );
			this.jabberClient.OnLoginRequired += new bedrock.ObjectHandler( this.jabberClient_OnLoginRequired );
			this.jabberClient.OnDisconnect += new bedrock.ObjectHandler( this.jabberClient_OnDisconnect );
			this.jabberClient.OnRegistered += new jabber.client.IQHandler( this.jabberClient_OnRegistered );
			this.jabberClient.OnStreamError += new jabber.protocol.ProtocolHandler( this.jabberClient_OnStreamError );
			this.jabberClient.OnError += new bedrock.ExceptionHandler( this.jabberClient_OnError );
			// 
			// helpButton
			// 
			this.helpButton.Anchor = ( ( System.Windows.Forms.AnchorStyles ) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left ) );
			this.helpButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.helpButton.Font = new System.Drawing.Font( "Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ( ( System.Byte ) ( 0 ) ) );
			this.helpButton.Location = new System.Drawing.Point( 16, 472 );
			this.helpButton.Name = "helpButton";
			this.helpButton.Size = new System.Drawing.Size( 39, 23 );
			this.helpButton.TabIndex = 10000;
			this.helpButton.Text = "Help";
			this.helpButton.Click += new System.EventHandler( this.helpButton_Click );
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenu = this.notifyIconMenu;
			this.notifyIcon.Icon = ( ( System.Drawing.Icon ) ( resources.GetObject( "notifyIcon.Icon" ) ) );
			this.notifyIcon.Text = "VelveTia";
			this.notifyIcon.Visible = true;
			this.notifyIcon.Click += new System.EventHandler( this.notifyIcon_Click );
			this.notifyIcon.DoubleClick += new System.EventHandler( this.notifyIconShowMenuItem_Click );
			this.notifyIcon.BalloonClick += new System.EventHandler( this.notifyIcon_BalloonClick );
			// 
			// notifyIconMenu
			// 
			this.notifyIconMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] { this.notifyIconShowMenuItem,
																							 this.notifyIconHideMenuItem,
																							 this.notifyIconHelpMenuItem,
																							 this.notifyIconAboutMenuItem,
																							 this.notifyIconExitMenuItem } );
			this.notifyIconMenu.Popup += new System.EventHandler( this.notifyIconMenu_Popup );
			// 
			// notifyIconShowMenuItem
			// 
			this.notifyIconShowMenuItem.Index = 0;
			this.notifyIconShowMenuItem.Text = "Show";
			this.notifyIconShowMenuItem.Click += new System.EventHandler( this.notifyIconShowMenuItem_Click );
			// 
			// notifyIconHideMenuItem
			// 
			this.notifyIconHideMenuItem.Index = 1;
			this.notifyIconHideMenuItem.Text = "Hide";
			this.notifyIconHideMenuItem.Click += new System.EventHandler( this.notifyIconHideMenuItem_Click );
			// 
			// notifyIconHelpMenuItem
			// 
			this.notifyIconHelpMenuItem.Index = 2;
			this.notifyIconHelpMenuItem.Text = "Help";
			this.notifyIconHelpMenuItem.Click += new System.EventHandler( this.notifyIconHelpMenuItem_Click );
			// 
			// notifyIconAboutMenuItem
			// 
			this.notifyIconAboutMenuItem.Index = 3;
			this.notifyIconAboutMenuItem.Text = "About";
			this.notifyIconAboutMenuItem.Click += new System.EventHandler( this.notifyIconAboutMenuItem_Click );
			// 
			// notifyIconExitMenuItem
			// 
			this.notifyIconExitMenuItem.Index = 4;
			this.notifyIconExitMenuItem.Text = "Exit";
			this.notifyIconExitMenuItem.Click += new System.EventHandler( this.notifyIconExitMenuItem_Click );
			// 
			// privacyPolicyLink
			// 
			this.privacyPolicyLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.privacyPolicyLink.Location = new System.Drawing.Point( 16, 424 );
			this.privacyPolicyLink.Name = "privacyPolicyLink";
			this.privacyPolicyLink.Size = new System.Drawing.Size( 81, 16 );
			this.privacyPolicyLink.TabIndex = 10001;
			this.privacyPolicyLink.TabStop = true;
			this.privacyPolicyLink.Text = "Privacy Policy";
			this.privacyPolicyLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.privacyPolicyLink_LinkClicked );
			// 
			// proxyConfigLink
			// 
			this.proxyConfigLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.proxyConfigLink.Location = new System.Drawing.Point( 121, 423 );
			this.proxyConfigLink.Name = "proxyConfigLink";
			this.proxyConfigLink.Size = new System.Drawing.Size( 71, 15 );
			this.proxyConfigLink.TabIndex = 10002;
			this.proxyConfigLink.TabStop = true;
			this.proxyConfigLink.Text = "Proxy Config";
			this.proxyConfigLink.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.proxyConfigLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler( this.proxyConfigLink_LinkClicked );
			// 
			// mastHeadControl
			// 
			this.mastHeadControl.Animate = false;
			this.mastHeadControl.BackColor = System.Drawing.Color.FromArgb( ( ( System.Byte ) ( 255 ) ), ( ( System.Byte ) ( 128 ) ), ( ( System.Byte ) ( 0 ) ) );
			this.mastHeadControl.Name = "mastHeadControl";
			this.mastHeadControl.Size = new System.Drawing.Size( 206, 128 );
			this.mastHeadControl.TabIndex = 10003;
			// 
			// StartupForm
			// 
			this.AcceptButton = this.loginButton;
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.BackColor = System.Drawing.Color.FromArgb( ( ( System.Byte ) ( 255 ) ), ( ( System.Byte ) ( 128 ) ), ( ( System.Byte ) ( 0 ) ) );
			this.ClientSize = new System.Drawing.Size( 206, 516 );
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.mastHeadControl,
																			this.proxyConfigLink,
																			this.privacyPolicyLink,
																			this.helpButton,
																			this.versionLabel,
																			this.getUsernameLinkLabel,
																			this.username,
																			this.forgotPasswordLinkLabel,
																			this.savePasswordCheckBox,
																			this.autoLoginCheckBox,
																			this.loginButton,
																			this.password2Label,
																			this.password2,
																			this.email,
																			this.lastname,
																			this.firstname,
																			this.password,
																			this.emailLabel,
																			this.lastnameLabel,
																			this.firstnameLabel,
																			this.passwordLabel,
																			this.usernameLabel } );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Icon = ( ( System.Drawing.Icon ) ( resources.GetObject( "$this.Icon" ) ) );
			this.MaximizeBox = false;
			this.Name = "StartupForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "VelveTia";
			this.Closing += new System.ComponentModel.CancelEventHandler( this.StartupForm_Closing );
			this.Load += new System.EventHandler( this.StartupForm_Load );
			this.ResumeLayout( false );
		}

		/// <summary>
		/// Order matters here: the debug listener must exist before anything logs, and the controls
		/// must exist before the saved registry values are copied into them.
		/// </summary>
		public StartupForm( string arg )
		{
			CreateDebugLog();
			InitializeComponent();
			mCommandLineArg = arg;

			Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler( this.StartupForm_SessionEnding );

			// Allows 1 to 64 ASCII letters or digits. loginButton_Click adds a separate length
			// check on top of this pattern.
			mLegalUserName = new Regex( "^[a-zA-Z0-9]{1,64}$" );
			// The pattern is not anchored, so it passes if an address-shaped substring appears
			// anywhere in the text.
			mLegalEmailAddress = new Regex( @"[-a-zA-Z0-9_.]+@[-a-zA-Z0-9.]+\.[a-zA-Z]{2,4}" );

			mRemoteServer = new RemoteServer( new SetValueDelegate( RemoteClientMessage ) );
			Log.SetNotifyIcon( notifyIcon );
			DebugXML.Instantiate( jabberClient );

			versionLabel.Text = ( "Version " + thisVersion + " - " + thisVersionDate );
			mastHeadControl.Animate = true;

			autoLoginCheckBox.Checked = mAutoLogin = IO.GetRegBool( "automaticLogin" );
			mUsername = username.Text = IO.GetReg( "username" );
			mPassword = password.Text = IO.GetReg( "password" );
			// A non-empty saved password is the only record that "Save Password" was checked.
			savePasswordCheckBox.Checked = mSavePassword = !mPassword.Equals( "" );


			// With no saved username, the form opens in register mode and auto-login is cleared in
			// the registry, so a stale flag cannot trigger a login.
			if ( mUsername.Equals( "" ) )
			{
				autoLoginCheckBox.Checked = mAutoLogin = false;
				IO.SetReg( "automaticLogin" , mAutoLogin );
				SwitchToRegisterMode();
			}
			else
			{
				// With auto-login the button stays disabled; OnLoginRequired logs in directly.
				if ( mAutoLogin )
					loginButton.Enabled = false;

				SwitchToLoginMode();
			}
		}

		#endregion

		#region open and close main window

		private void CreateDebugLog()
		{
			string p = IO.AppRootDir;
			// FileMode.Create truncates the log on every start. FileShare.Read lets other programs
			// read it while it is open, and AutoFlush writes each line at once.
			FileStream f = new FileStream( Path.Combine( p , "debug.log" ) , FileMode.Create , FileAccess.Write , FileShare.Read , 32 , false );
			System.Diagnostics.Debug.Listeners.Add( new TextWriterTraceListener( f ) );
			System.Diagnostics.Debug.AutoFlush = true;
		}

		#endregion

		#region handle remote message from IPS.DLL

		// use any command-line argument from WIN4 to execute a remote command here
		[STAThread]
		public static void Main( string[] args )
		{
			// first get all running instances
			Process[] myChats = Process.GetProcessesByName( "VelveTia" );

			// Stays null when there are no arguments; in that case OPENMSG is sent instead.
			string arg = null;

			if ( args.Length > 0 )
			{
				arg = args[0];

				// Only "%20" is decoded, and only when a '%' appears after the first character.
				if ( arg.IndexOf( "%" ) > 0 )
					arg = arg.Replace( "%20" , " " );
			}

			// The count includes this process, so more than one match means another instance is
			// already running. The argument is forwarded to it and this process exits without
			// showing a form.
			if ( myChats.Length > 1 )
			{
				RemoteServer.SendStringToRemoteServer( arg == null ? OPENMSG : arg );
			}
			else
			{
				Application.Run( new StartupForm( arg ) );
			}
		}

		private void RemoteClientMessage( string s )
		{
			if ( mMainWindow != null )
			{
				// OPENMSG brings the window forward; any other string is treated as a link to
				// parse.
				if ( OPENMSG.Equals( s ) )
					mMainWindow.ShowActivate();
				else
					mMainWindow.ParseVelveTiaUrl( s );
			}
			else
			{
				// Before login there is no window yet, so the string is stored and delivered when
				// MainWindow is created.
				mCommandLineArg = s;
			}
		}

		#endregion

		#region get external IP address

		private void StartupForm_Load( object sender , System.EventArgs e )
		{
			// The resolve runs asynchronously so the form can paint first. It serves only as a
			// network check; the resolved address itself is not used.
			Dns.BeginResolve( "www.snapshare.example" , new AsyncCallback( DnsDone ) , null );
		}

		private void DnsDone( IAsyncResult result )
		{
			try
			{
				// Any exception from the resolve counts as having no network.
				Dns.EndResolve( result );
			}
			catch ( Exception )
			{
				Log.Message( "No network found!" , "Starting up offline as " + IO.MyUsername , LogType.debug );
				mNoServer = true;
			}

			// The callback may run on a worker thread, so Launch is posted to the form's thread
			// before it touches any controls.
			if ( InvokeRequired )
				BeginInvoke( new ThreadStart( Launch ) );
			else
				Launch();
		}

		private void Launch()
		{
			if ( mNoServer )
			{
				Hide();
				// In offline mode there is no HTTP server or client, no external address and no
				// argument, and the firewall status is "offline".
				mMainWindow = new MainWindow( this , jabberClient , null , null , "" , "offline" , null );
				mMainWindow.Show();
			}
			else
			{
				// The HTTP server and client are created once here and later handed to MainWindow
				// in OnAuthenticate.
				mHttpServer = new HttpServer( 52225 , IO.AppRootDir , "42" );
				mHttpServer.InvokeControl = this;
				mHttpServer.HttpServerProgress += new ProgressHandler( Log.Progress.UpdateProgress );

				mHttpClient = new HttpClient( jabberClient );
				mHttpClient.InvokeControl = this;
				mHttpClient.HttpClientProgress += new ProgressHandler( Log.Progress.UpdateProgress );

				mFileComplete = new ProgressHandler( Http_FileComplete );

				GetExternalAddress();
			}
		}

		private void GetExternalAddress()
		{
			// Subscribed for each fetch and removed on completion, so repeated reconnects never
			// stack handlers.
			mHttpClient.HttpClientComplete += mFileComplete;
			mHttpClient.AsyncGetUrlToFile( "VelveTia" , "http://www.snapshare.example/services/ipxp.php?sid=42" , Path.Combine( IO.AppRootDir , "ip.php.txt" ) , 0 , null , null );
		}

		/// <summary>
		/// Expects at least three dot-separated integer parts; anything else makes the index or the
		/// parse throw.
		/// </summary>
		private bool NeedUpdateTo( string ls )
		{
			string[] latest = ls.Split( '.' );
			string[] mine = StartupForm.thisVersion.Split( '.' );
			// Weights 1000, 100 and 1 turn "1.2.2" into 1202 and "1.3.0" into 1300, so 1300 > 1202
			// means an upgrade is needed.
			int l = int.Parse( latest[0] ) * 1000 + int.Parse( latest[1] ) * 100 + int.Parse( latest[2] );
			int m = int.Parse( mine[0] ) * 1000 + int.Parse( mine[1] ) * 100 + int.Parse( mine[2] );
			return ( l > m ) ? true : false;
		}

		private void Http_FileComplete( object httpClient , ProgressArgs args )
		{
			Debug.WriteLine( "file complete: " + args.path );

			// now get queue in order
			if ( args.path.EndsWith( "ip.php.txt" ) )
			{
				// Only the address file drives startup; other completed files are ignored here.
				mHttpClient.HttpClientComplete -= mFileComplete;
				if ( args.isAborted )
				{
					if ( mReconnecting )
					{
						// Example: after 5 seconds the next wait is 10, and at 55 it becomes 60;
						// from 60 it stays at 60.
						if ( mAutoReconnect < 60 )
							mAutoReconnect += 5;

						Log.Message( "reconnect failed" , "waiting " + mAutoReconnect + " seconds..." , LogType.debug );

						// then try again after N seconds
						mReconnectTimer = new System.Windows.Forms.Timer();
						mReconnectTimer.Interval = mAutoReconnect * 1000;
						mReconnectTimer.Tick += new EventHandler( Reconnect );
						mReconnectTimer.Start();
					}
					else
					{
						// A failed first fetch is fatal: the request's error text is shown and the
						// program closes.
						Hide();
						MessageBox.Show( ( ( HttpRequest ) args.state ).ErrorMessage , "VelveTia failed to connect to server" , MessageBoxButtons.OK , MessageBoxIcon.Warning );
						Close();
					}
				}
				else
				{
					StreamReader r = new StreamReader( args.path );
					string ret = r.ReadLine();
					r.Close();
					// The first line must hold at least three space-separated fields: external
					// address, firewall status and latest version.
					string[] results = ret.Split( ' ' );
					mExternalIpAddr = results[0];
					mFirewallStatus = results[1];
					string lv = results[2];
					if ( NeedUpdateTo( lv ) )
					{
						UpgradeDialog ud = new UpgradeDialog();
						DialogResult d = ud.ShowDialog();
						if ( d == DialogResult.OK )
							Process.Start( "http://www.snapshare.example/downloads/Installer.exe" );
						// The program closes whether or not the user accepts the upgrade, so an
						// outdated copy never connects.
						Close();

					}
					else
					{
						ConnectToJabberServer();
					}
				}
			}
		}

		public void ConnectToJabberServer()
		{
			Log.Message( "Startup" , "connecting to jabber server..." , LogType.debug );

			try
			{
				string newType = IO.GetReg( "ProxyType" );

				// The registry holds the enum name as text; an empty value or "None" means a
				// direct connection on port 5222.
				if ( newType.Length > 0 && !newType.Equals( "None" ) )
				{
					jabberClient.Proxy = ( ProxyType ) Enum.Parse( typeof( ProxyType ) , newType );
					jabberClient.ProxyUsername = IO.GetReg( "ProxyUsername" );
					jabberClient.ProxyPassword = IO.GetReg( "ProxyPassword" );
					jabberClient.ProxyHost = IO.GetReg( "ProxyHost" );
					// An HTTP proxy connects to port 443; other proxy types keep the client's
					// current port. The proxy port defaults to 1080.
					if(jabberClient.Proxy == ProxyType.HTTP )
						jabberClient.Port = 443;
					jabberClient.ProxyPort = IO.GetRegInt( "ProxyPort" , 1080 );

					Debug.WriteLine( "using proxy for jabber: " + jabberClient.ProxyHost + ":" + jabberClient.ProxyPort );
				}
				else
				{
					jabberClient.Proxy = ProxyType.None;
					jabberClient.Port = 5222;
				}

				// The outcome arrives through events: OnLoginRequired on success, OnError on
				// failure. Only socket exceptions are caught here; they are logged and nothing
				// else happens.
				jabberClient.Connect();
			}
			catch ( System.Net.Sockets.SocketException e )
			{
				Debug.WriteLine( "can't connect: " + e.Message );
			}
		}

		private void SwitchToLoginMode()
		{
			this.SuspendLayout();

			using ( Graphics gr = Graphics.FromHwnd( Handle ) )
			{
				// The height is scaled by the vertical DPI against 96; at 120 DPI it becomes 365 ×
				// 1.25 = 456 pixels.
				this.Size = new Size( Size.Width , ( int ) ( 365 * ( gr.DpiY / 96 ) ) );
			}

			password2Label.Hide();
			password2.Hide();

			firstnameLabel.Hide();
			firstname.Hide();

			lastnameLabel.Hide();
			lastname.Hide();


			emailLabel.Hide();
			email.Hide();

			forgotPasswordLinkLabel.Enabled = true;

			savePasswordCheckBox.Enabled = true;
			savePasswordCheckBox.Visible = autoLoginCheckBox.Visible = true;
			autoLoginCheckBox.Enabled = true;

			username.Text = mUsername;
			password.Text = mPassword;

			loginButton.Text = Text = "Sign On";
			loginButton.TabIndex = 2;
			getUsernameLinkLabel.Text = "Get a Username";

			mIsInRegisterMode = false;
			this.ResumeLayout( true );
		}

		/// <summary>
		/// Shows the extra registration fields and clears both text boxes, so saved credentials are
		/// not shown in register mode.
		/// </summary>
		private void SwitchToRegisterMode()
		{
			this.SuspendLayout();

			using ( Graphics gr = Graphics.FromHwnd( Handle ) )
			{
				this.Size = new Size( Size.Width , ( int ) ( 540 * ( gr.DpiY / 96 ) ) );
				Debug.WriteLine( "the dpi is: " + gr.DpiX );
			}

			password2Label.Show();
			password2.Show();

			firstnameLabel.Show();
			firstname.Show();

			lastnameLabel.Show();
			lastname.Show();

			emailLabel.Show();
			email.Show();

			savePasswordCheckBox.Enabled = false;
			autoLoginCheckBox.Enabled = false;
			savePasswordCheckBox.Visible = autoLoginCheckBox.Visible = false;

			forgotPasswordLinkLabel.Enabled = false;

			// very security dependent
			errorProvider.SetError( password , "" );

			username.Text = password.Text = "";
			loginButton.Text = Text = "Register";
			loginButton.TabIndex = 7;
			getUsernameLinkLabel.Text = "Already got a Username?";

			mIsInRegisterMode = true;
			this.ResumeLayout( true );
		}

		/// <summary>
		/// The connection must already exist, since Login runs from OnLoginRequired or after
		/// registration.
		/// </summary>
		private void Login()
		{
			jabberClient.User = mUsername;
			jabberClient.Password = mPassword;
			jabberClient.Resource = "VelveTiaXP";
			jabberClient.Login();
		}

		#endregion

		/// <summary>
		/// Closes the session, disposes of the main window and reconnects so the form can accept a
		/// new login. Auto-login is cleared first so the reconnect does not log the same user back
		/// in.
		/// </summary>
		public void Logout()
		{
			mAutoLogin = autoLoginCheckBox.Checked = false;

			// Set for the duration of Close and ReallyClose so the disconnect this causes does not
			// start the reconnect timer.
			mLoggingOut = true;
			jabberClient.Close();
			mMainWindow.ReallyClose();
			mLoggingOut = false;

			// Restores this form as the client's invoke control before reconnecting.
			jabberClient.InvokeControl = this;

			ConnectToJabberServer();
			Show();
		}

		/// <summary>
		/// Marks the session as logging out so the disconnect does not reconnect, then closes the
		/// main window and log before the form.
		/// </summary>
		private void StartupForm_SessionEnding( object sender , Microsoft.Win32.SessionEndingEventArgs e )
		{
			System.Diagnostics.Debug.WriteLine( "Exited VelveTia due to Windows session ending: " + e.Reason );
			Idle.IdleTrackerTerm();
			mLoggingOut = true;
			if ( mMainWindow != null )
				mMainWindow.ReallyClose();
			Log.GetReadyToDispose();
			Close();
		}

		private void getUsernameLinkLabel_LinkClicked( object sender , System.Windows.Forms.LinkLabelLinkClickedEventArgs e )
		{
			if ( mIsInRegisterMode )
				SwitchToLoginMode();
			else
				SwitchToRegisterMode();
		}

		/// <summary>
		/// The button is disabled at once so a second click cannot send a second request. Each
		/// failed check re-enables it and stops at the first error.
		/// </summary>
		private void loginButton_Click( object sender , System.EventArgs e )
		{
			loginButton.Enabled = false;

			if ( mIsInRegisterMode )
			{
				// Usernames are trimmed and lowercased before checking, so "Bob " is stored as
				// "bob".
				string s = username.Text.Trim().ToLower();
				if ( !s.Equals( username.Text ) )
					username.Text = s;
				// Together with the pattern this accepts 3 to 63 letters or digits.
				if ( username.Text.Length < 3 || username.Text.Length >= 64 || !mLegalUserName.IsMatch( username.Text ) )
				{
					errorProvider.SetError( username , username.Text.Length == 0 ? "You must pick a username." : "Usernames can only have between 3 and 64 alphanumeric characters." );
					loginButton.Enabled = true;

					return;
				}
				errorProvider.SetError( username , "" );

				// Accepts passwords from 6 to 15 characters.
				if ( password.Text.Length < 6 || password.Text.Length >= 16 )
				{
					errorProvider.SetError( password , "Passwords must have between 6 and 16 characters." );
					loginButton.Enabled = true;
					return;
				}
				errorProvider.SetError( password , "" );

				if ( !password.Text.Equals( password2.Text ) )
				{
					errorProvider.SetError( password2 , "Passwords don't match." );
					loginButton.Enabled = true;
					return;
				}
				errorProvider.SetError( password2 , "" );

				if ( firstname.Text.Length == 0 )
				{
					errorProvider.SetError( firstname , "Must enter a first name." );
					loginButton.Enabled = true;
					return;
				}

				if ( lastname.Text.Length == 0 )
				{
					errorProvider.SetError( lastname , "Must enter a last name." );
					loginButton.Enabled = true;
					return;
				}

				s = email.Text.Trim();
				if ( !s.Equals( email.Text ) )
					email.Text = s;
				if ( !mLegalEmailAddress.IsMatch( email.Text ) )
				{
					errorProvider.SetError( email , "Illegal E-Mail Address." );
					loginButton.Enabled = true;
					return;
				}
				errorProvider.SetError( email , "" );

				// The reply arrives through OnRegInfo, which fills in the credentials, and then
				// OnRegistered.
				jabberClient.Register( new JID( username.Text + "@" + jabberClient.Server ) );
			}
			else
			{
				username.Text = username.Text.Trim().ToLower();

				mUsername = username.Text;
				mPassword = password.Text;
				mAutoLogin = autoLoginCheckBox.Checked;
				mSavePassword = savePasswordCheckBox.Checked;

				IO.SetReg( "automaticLogin" , mAutoLogin );
				IO.SetReg( "username" , mUsername );
				// The password is stored only when "Save Password" is checked; otherwise an empty
				// string is written, and the constructor reads that as unchecked.
				IO.SetReg( "password" , mSavePassword ? mPassword : "" );

				Login();
			}
		}

		/// <summary>
		/// Auto-login needs a saved password, so unchecking save also unchecks and disables
		/// auto-login.
		/// </summary>
		private void savePasswordCheckBox_CheckedChanged( object sender , System.EventArgs e )
		{
			autoLoginCheckBox.Enabled = savePasswordCheckBox.Checked;
			if ( !savePasswordCheckBox.Checked )
				autoLoginCheckBox.Checked = false;
		}

		private void versionLabel_Click( object sender , System.EventArgs e )
		{
			DebugXML.Instance().Show();
			DebugXML.Instance().BringToFront();
		}

		public static void ShowHelp()
		{
			Process.Start( "http://www.snapshare.example/help/" );
		}

		private void helpButton_Click( object sender , System.EventArgs e )
		{
			ShowHelp();
		}

		private void forgotPasswdLinkLabel_LinkClicked( object sender , System.Windows.Forms.LinkLabelLinkClickedEventArgs e )
		{
			Process.Start( "http://www.snapshare.example/help/Passwords/" );
		}

		private void jabberClient_OnLoginRequired( object sender )
		{
			mastHeadControl.Animate = false;

			// While reconnecting, the credentials from the last login are reused without user
			// input.
			if ( mReconnecting )
				Login();
			else
			{
				loginButton.Enabled = true;

				if ( mAutoLogin )
					Login();
			}
		}
		private void jabberClient_OnAuthenticate( object sender )
		{
			if ( mReconnecting )
			{
				mReconnecting = false;
				Debug.WriteLine( "reconnected!" );

				// The protocol factory is added on every successful authentication, both on first
				// login and on reconnect.
				jabberClient.AddFactory( new velvetia.protocol.Factory() );

				if ( mMainWindow != null )
					mMainWindow.Reconnected();
			}
			else
			{
				// A new account gets its vCard before the main window opens, using the name and
				// email fields still on the form.
				if ( mJustRegistered )
				{
					mJustRegistered = false;
					SetVCard();
				}

				jabberClient.AddFactory( new velvetia.protocol.Factory() );

				errorProvider.SetError( password , "" );

				mMainWindow = new MainWindow( this , jabberClient , mHttpServer , mHttpClient , mExternalIpAddr , mFirewallStatus , mCommandLineArg );
				Hide();
				mMainWindow.Show();

			}
		}
		private void jabberClient_OnAuthError( object sender , jabber.protocol.client.IQ iq )
		{
			if ( mReconnecting )
				Debug.WriteLine( "auth error on reconnect... should never happen!" );
			else
			{
				// A failure right after registering returns the form to login mode and clears the
				// saved auto-login flag.
				if ( mIsInRegisterMode )
				{
					autoLoginCheckBox.Checked = mAutoLogin = false;
					IO.SetReg( "automaticLogin" , mAutoLogin );
					SwitchToLoginMode();
				}

				errorProvider.SetError( password , "Incorrect Password." );
				password.Focus();
				loginButton.Enabled = true;
			}
		}

		/// <summary>
		/// Answers the server's registration-field request by replacing its query with one that
		/// carries only the username and password.
		/// </summary>
		public void jabberClient_OnRegInfo( object sender , jabber.protocol.client.IQ iq )
		{
			iq.RemoveChild( iq.Query );
			jabber.protocol.iq.Register reg = new jabber.protocol.iq.Register( jabberClient.Document );
			reg.Username = username.Text;
			reg.Password = password.Text;
			iq.Query = reg;
		}

		private void SetVCardCallback( object sender , IQ i , object data )
		{
			Debug.WriteLine( "set vcard" );
		}

		private void SetVCard()
		{
			VCardIQ viq = new VCardIQ( jabberClient.Document );
			VCard vc = viq.VCard;

			// The vCard is addressed to the user's own JID on the client's server.
			viq.To = mUsername + "@" + jabberClient.Server;

			VCard.VEmail ve = new VCard.VEmail( jabberClient.Document );
			ve.UserId = email.Text;
			ve.Type = EmailType.INTERNET;
			vc.SetEmail( ve );

			vc.FullName = firstname.Text + " " + lastname.Text;
			vc.ComplexName = new VCard.VName( jabberClient.Document );
			vc.ComplexName.Given = firstname.Text;
			vc.ComplexName.Family = lastname.Text;

			viq.Type = IQType.SET;
			jabberClient.Tracker.BeginIQ( viq , new IqCB( SetVCardCallback ) , null );
		}

		private void jabberClient_OnRegistered( object sender , jabber.protocol.client.IQ i )
		{
			if ( i.Type == IQType.ERROR )	// means user name is already registered
			{
				errorProvider.SetError( username , i.Error.InnerText );
				username.Focus();
			}
			else
			{
				// The password is kept only in memory here; the registry entry is written only by
				// a later sign-on with "Save Password" checked.
				mUsername = username.Text;
				IO.SetReg( "username" , mUsername );
				mPassword = password.Text;
				mJustRegistered = true;
				autoLoginCheckBox.Checked = savePasswordCheckBox.Checked = false;
				SwitchToLoginMode();
				Login();
			}

			loginButton.Enabled = true;
		}

		private void Reconnect( object state , EventArgs args )
		{
			// The timer is a one-shot: it is stopped and released before each attempt, and a new
			// one is built if the attempt fails.
			mReconnectTimer.Stop();
			mReconnectTimer.Dispose();
			mReconnectTimer = null;

			mReconnecting = true;
			Log.Message( "reconnecting" , "reconnecting..." , LogType.debug );
			GetExternalAddress();
		}

		/// <summary>
		/// Failures while reconnecting are not reported here. Otherwise the user may open proxy
		/// settings and retry; any other answer closes the program.
		/// </summary>
		private void jabberClient_OnError( object sender , Exception ex )
		{
			if ( !mReconnecting )
			{
				Log.Message( "Jabber error" , ex.Message , LogType.debug );

				mastHeadControl.Animate = false;

				DialogResult r = MessageBox.Show( this , "Do you want to configure Socks?" ,
					"VelveTia failed to connect to the server" , MessageBoxButtons.OKCancel , MessageBoxIcon.Question , MessageBoxDefaultButton.Button1 );
				if ( r == DialogResult.OK )
				{
					Hide();
					ProxyConfigForm pcf = new ProxyConfigForm();
					if ( pcf.ShowDialog() == DialogResult.OK )
					{
						Show();
						ConnectToJabberServer();
					}
					else
						Close();
				}
				else
					Close();
			}
		}

		/// <summary>
		/// Every unplanned disconnect resets the wait to 5 seconds and schedules Reconnect; planned
		/// closes set mLoggingOut beforehand.
		/// </summary>
		private void jabberClient_OnDisconnect( object sender )
		{
			if ( !mLoggingOut )
			{
				// again first try is right away
				mAutoReconnect = 5;

				if ( mMainWindow != null )
					mMainWindow.Disconnected();

				// then try again after N seconds
				Log.Message( "disconnected" , "waiting " + mAutoReconnect + " seconds..." , LogType.debug );
				mReconnectTimer = new System.Windows.Forms.Timer();
				mReconnectTimer.Interval = mAutoReconnect * 1000;
				mReconnectTimer.Tick += new EventHandler( Reconnect );
				mReconnectTimer.Start();
			}
		}

		private void notifyIcon_Click( object sender , System.EventArgs e )
		{
		}

		private void notifyIconShowMenuItem_Click( object sender , System.EventArgs e )
		{
			if ( mMainWindow != null )
				mMainWindow.ShowActivate();
		}

		private void notifyIconHideMenuItem_Click( object sender , System.EventArgs e )
		{
			if ( mMainWindow != null )
				mMainWindow.Hide();
		}

		private void notifyIconHelpMenuItem_Click( object sender , System.EventArgs e )
		{
			ShowHelp();
		}

		private void notifyIconAboutMenuItem_Click( object sender , System.EventArgs e )
		{
			AboutBox.Instance().Show();
		}

		public void notifyIconExitMenuItem_Click( object sender , System.EventArgs e )
		{
			Close();
		}

		private void notifyIcon_BalloonClick( object sender , EventArgs e )
		{
		}

		private void notifyIconMenu_Popup( object sender , EventArgs e )
		{
		}

		/// <summary>
		/// The main window is disposed of along with this form, whichever path led to the close.
		/// </summary>
		private void StartupForm_Closing( object sender , System.ComponentModel.CancelEventArgs e )
		{
			if ( mMainWindow != null )
				mMainWindow.ReallyClose();
		}

		private void privacyPolicyLink_LinkClicked( object sender , System.Windows.Forms.LinkLabelLinkClickedEventArgs e )
		{
			Process.Start( "http://www.snapshare.example/about/Privacy/" );
		}

		private void proxyConfigLink_LinkClicked( object sender , System.Windows.Forms.LinkLabelLinkClickedEventArgs e )
		{
			ProxyConfigForm f = new ProxyConfigForm();
			f.ShowDialog();
		}

		private void jabberClient_OnStreamError( object sender , System.Xml.XmlElement element )
		{
			// Set first so the disconnect that follows does not schedule a reconnect while the
			// program shuts down.
			mLoggingOut = true;

			Log.GetReadyToDispose();
			Close();
		}
	}
}
