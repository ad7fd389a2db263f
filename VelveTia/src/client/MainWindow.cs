/*
 * Main window of a shared picture-album client that talks to a Jabber server for roster, presence,
 * album queries and chat, and moves files through an HTTP client and server. The constructor
 * builds the toolbar and the cloned context menus. Load then takes one of two paths: with an HTTP
 * server it wires the user, album and sync managers and starts a chained handshake (roster, then
 * albums, then server time, then presence and sync); without one it loads the saved album list for
 * viewing only. Manager events keep the album list, the two user lists and the side panels
 * current. The album selected in the list, the preview album, drives the details, the toolbar
 * state and which users are underlined. A static instance gives other code the connection and
 * managers, and closing hides the window unless ReallyClose was called.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Remoting;
using jabber;
using jabber.connection;
using jabber.protocol.client;
using jabber.client;
using jabber.protocol.iq;
using Salamander.Windows.Forms;
using velvetia.http;
using velvetia.protocol;
using velvetia.util;
using bedrock.util;

namespace velvetia.client {
    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/MainWindow.cs,v 1.84 2003/05/17 02:24:41 devuser Exp $")]
	public class MainWindow : System.Windows.Forms.Form {
        
        /// <summary>
        /// Windows message that asks whether the user session may end; WndProc answers it by
        /// closing for real.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        
        /// <summary>
        /// Designer container; usersImageList and toolTip are created with it as their owner, so
        /// they are tied to this form.
        /// </summary>
        private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ListView albumList;
		private System.Windows.Forms.ColumnHeader statusColumn;
		private System.Windows.Forms.ColumnHeader nameColumn;
		private System.Windows.Forms.ColumnHeader ownerColumn;
		private System.Windows.Forms.ColumnHeader membersColumn;
		private System.Windows.Forms.ColumnHeader picturesColumn;
		private System.Windows.Forms.ColumnHeader lastModColumn;
		/// <summary>
		/// Vertical splitter between the left panel bar and the right side; its position is saved
		/// on close and restored, held to at least 150, in MainWindow_Load.
		/// </summary>
		private IPSplitter v_splitter;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem viewMenu;
		private System.Windows.Forms.MenuItem viewIconsMenuItem;
		private System.Windows.Forms.MenuItem viewFilmStripMenuItem;
		private System.Windows.Forms.MenuItem albumMenu;
		private System.Windows.Forms.MenuItem newAlbumMenuItem;
		private System.Windows.Forms.MenuItem inviteUserMenuItem;
		private System.Windows.Forms.MenuItem leaveAlbumMenuItem;
		private System.Windows.Forms.MenuItem addPictureMenuItem;
        private System.Windows.Forms.MenuItem printMenuItem;
        private System.Windows.Forms.MenuItem windowMenu;
		private System.Windows.Forms.MenuItem progressMenuItem;
        private System.Windows.Forms.MenuItem preferencesMenuItem;
		private System.Windows.Forms.MenuItem helpMenu;
		private System.Windows.Forms.MenuItem aboutMenuItem;
        private System.Windows.Forms.MenuItem velvetiaHelpMenuItem;
        private System.Windows.Forms.OpenFileDialog addPictureDialog;
		private Salamander.Windows.Forms.CollapsiblePanelBar collapsiblePanelBar;
        private System.Windows.Forms.ImageList usersImageList;
		private Salamander.Windows.Forms.CollapsiblePanel onlineUsersPanel;
		private System.Windows.Forms.ListView onlineUsersListView;
		private Salamander.Windows.Forms.CollapsiblePanel offlineUsersPanel;
		private System.Windows.Forms.ListView offlineUsersListView;
		private Salamander.Windows.Forms.CollapsiblePanel commentsPanel;
		private System.Windows.Forms.Button addCommentButton;
		private System.Windows.Forms.RichTextBox commentsRichTextBox;
		private Salamander.Windows.Forms.CollapsiblePanel detailsPanel;
		private System.Windows.Forms.RichTextBox detailsRichTextBox;
		private System.Windows.Forms.Panel rightSidePanel;
		/// <summary>
		/// Horizontal splitter between the album list above and the album view below, held to at
		/// least 90 when restored.
		/// </summary>
		private IPSplitter h_splitter;
		private AlbumView albumView;
		private System.Windows.Forms.ColumnHeader offlineUsersColumn;
		private System.Windows.Forms.ColumnHeader onlineUsersColumn;
        private System.Windows.Forms.MenuItem viewSlideShowMenuItem;
        private System.Windows.Forms.MenuItem userMenu;
        private System.Windows.Forms.MenuItem chatUserMenuItem;
        private System.Windows.Forms.MenuItem acceptInvitationUserMenuItem;
        private System.Windows.Forms.MenuItem deleteUserMenuItem;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Toolbar whose button at each index is the Tool with that value, because AddButton adds
        /// them in enum order.
        /// </summary>
        private IPToolbar toolBar;
        private ProgressButton progressButton;
        /// <summary>
        /// Zoom control for icon size, from 16 to 256, starting at 136 unless a saved IconZoom
        /// replaces it; it is hidden while the film strip view is shown.
        /// </summary>
        private IPTrackBar ipTrackBar;
        private System.Windows.Forms.MenuItem setScreenSaverMenuItem;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.MenuItem sendEmailReminderMenuItem;
        private System.Windows.Forms.MenuItem editMenu;
        private System.Windows.Forms.MenuItem cutMenuItem;
        private System.Windows.Forms.MenuItem copyMenuItem;
        private System.Windows.Forms.MenuItem pasteMenuItem;
        private System.Windows.Forms.MenuItem deleteMenuItem;
        private System.Windows.Forms.MenuItem releaseNotesMenuItem;
        
        private System.Windows.Forms.MenuItem addCommentAlbumMenuItem;
        
        /// <summary>
        /// Connections and managers handed in or built at startup; mUsersManager and
        /// mSyncController stay null in offline mode because only the online branch of
        /// MainWindow_Load creates them.
        /// </summary>
        private StartupForm mStartupForm;
		private JabberClient mJabberClient;
		private HttpServer mHttpServer;
        private HttpClient mHttpClient;
        private UsersManager mUsersManager;
        private AlbumManager mAlbumsManager;
        private SyncController mSyncController;
        /// <summary>
        /// Null until TimeCallback sets it; AlbumsManager_AlbumAdded treats null as "handshake not
        /// finished" and skips sorting, invitation alerts and status updates.
        /// </summary>
        private PresenceStatus mMyPresence = null;
        /// <summary>
        /// Mode the user last chose, icons or film strip; UpdateSelectedAlbumListItem returns to it
        /// after an invitation view.
        /// </summary>
        private AlbumView.DisplayModes mMainDisplayMode = AlbumView.DisplayModes.icons;
        /// <summary>
        /// Link passed at startup, possibly null; online it is handled once in GetAlbumsCallback
        /// and then cleared, offline at the end of MainWindow_Load.
        /// </summary>
        private string mCommandLineArg;
        private string mExternalIpAddr;
        /// <summary>
        /// Reachability text from startup; only the exact string "open" sets mAmOpen.
        /// </summary>
        private string mFirewallStatus;
        private bool mAmOpen;
        /// <summary>
        /// Set false at construction; when true, Visability reports "asleep" ahead of the open or
        /// firewalled state.
        /// </summary>
        private bool mIsSleeping;
        /// <summary>
        /// Server UTC time string from TimeCallback; it is one of the parts of the Visability
        /// string.
        /// </summary>
        private string mLoginTime;
        /// <summary>
        /// Idle watcher, created only on the online path of MainWindow_Load.
        /// </summary>
        private Idle mIdle;
        /// <summary>
        /// Registration time from the roster reply, shown in the sign-in log message.
        /// </summary>
        private DateTime mRegisteredDateTime;
        private System.Windows.Forms.MenuItem tellAFriendMenuItem;
        private System.Windows.Forms.MenuItem wizardMenuItem;
        
        /// <summary>
        /// Both lists use 32 by 32 images; AddButton adds images only to the alpha list.
        /// </summary>
        private ImageList mToolbar32ImageList = new ImageList();
        private IPImageList mToolbarImagesWithAlpha = new IPImageList();

        /// <summary>
        /// When false, MainWindow_Closing cancels the close and hides the window; ReallyClose sets
        /// it to true.
        /// </summary>
        private bool mReallyClosing = false;
        private bool mUseAlertSound = true;

        /// <summary>
        /// Each value doubles as a toolbar button index and as an index into ToolTips and ToolText,
        /// so inserting or moving a value needs all three changed together. The separators take an
        /// index like any other button.
        /// </summary>
        enum Tool {newalbum, addpicture, comment, invite, tellafriend, 
                    seperator1, iconview, filmstripview, seperator2, help}
        
        /// <summary>
        /// One entry per Tool in enum order; an empty tooltip tells AddButton to load no image,
        /// which is how the separators are marked.
        /// </summary>
        private string[] ToolTips = new String[] {
            "New Album  Wizard",
            "Add Pictures to Album",
            "Comment on this Album",
            "Invite VelveTia User",
            "Email a Friend About VelveTia",
            "",
            "Icon View",
            "Film Strip View",
            "",
            "Help from VelveTia.example",
        };

        /// <summary>
        /// Button captions, one per Tool in enum order; separators have empty text.
        /// </summary>
        private string[] ToolText = new String[] {
            "New Album", 
            "Add Pictures",
            "Comment",
            "Invite User",
            "TellAFriend",
            "",
            "Icons",
            "Filmstrip",
            "",
            "Help"
        };
		
		/// <summary>
		/// Values are image indices in usersImageList, so the images there must keep this order:
		/// offline, active, idle.
		/// </summary>
		enum UserIconStates {
			offline, active, idle
		}
		
		/// <summary>
		/// Receives the connection objects built at startup; a null httpServer means offline mode
		/// and commandLineArg may be null. Event wiring that needs the user and album managers is
		/// left to MainWindow_Load, which runs after the handle exists.
		/// </summary>
		public MainWindow(StartupForm startupForm, JabberClient jabberClient, 
            HttpServer httpServer, HttpClient httpClient, 
            string externalIpAddr, string firewallStatus, string commandLineArg) {
            // The static instance is set first because the static accessors below read it, and
            // other parts may call them while construction is still running.
            sMainWindow = this;

            // Forces the window handle to exist before any Invoke-based callbacks can target this
            // form.
            this.CreateControl();

            mStartupForm = startupForm;
			mJabberClient = jabberClient;
			mHttpServer = httpServer;
			mHttpClient = httpClient;
            mExternalIpAddr = externalIpAddr; 
            mFirewallStatus = firewallStatus;
            mCommandLineArg = commandLineArg;
            // A null HTTP server means startup found no network, and the whole window then runs in
            // offline mode.
            mIsConnected = mHttpServer != null;
            // Any other firewall text, including a different letter case, counts as firewalled in
            // the Visability string.
            mAmOpen = mFirewallStatus.Equals("open");
            mIsSleeping = false;
            // The alert sound preference comes from the PlayAlertSounds setting at each start.
            UseAlertSound = IO.GetRegBool("PlayAlertSounds");
			
			// InitializeComponent creates every control used below, so none of them may be touched
			// before this call.
			InitializeComponent();

            // The toolbar gets both lists, but images go only into the alpha list; ImageIndex
            // values set in AddButton refer to it.
            mToolbar32ImageList.ImageSize = new Size(32,32);            
            toolBar.ImageList = mToolbar32ImageList;            
            mToolbarImagesWithAlpha.ImageSize = new Size(32,32); 
            toolBar.ImageListWithAlpha = mToolbarImagesWithAlpha;            

            // Buttons are added in enum order, so a button's index in toolBar.Buttons equals its
            // Tool value; the casts to int below depend on that, as do the ToolTips and ToolText
            // arrays, which must keep one entry per Tool in the same order.
            foreach (Tool tool in System.Enum.GetValues(typeof(Tool)))
                AddButton(tool);
            // Icon view is the starting mode, so only the film strip button is live.
            toolBar.Buttons[(int)Tool.iconview].Enabled = false;
            toolBar.Buttons[(int)Tool.filmstripview].Enabled = true;
            // Repaints the toolbar so the changed enabled states show at once.
            toolBar.Invalidate();

			albumList.Items.Clear();
            // Album rows show a 128 by 32 preview strip; the image index of each row is its
            // position in this list, added in AlbumsManager_AlbumAdded.
            albumList.SmallImageList = new ImageList(); 
            albumList.SmallImageList.ImageSize = new Size(128,32);
            albumList.SmallImageList.ColorDepth = ColorDepth.Depth24Bit;
            // The sort manager is given the comparer type and sorts on column 0 in descending
            // order at the start; later Sort calls reapply the current order after rows change.
            ListViewSortManager albumListSorter = new ListViewSortManager(albumList, typeof(AlbumListComparer));
            albumListSorter.Sort(0, SortOrder.Descending);

            // albumview menu
            inviteUserMenuItem.Click+=new EventHandler(albumView.inviteUserMenuItem_Click);
            leaveAlbumMenuItem.Click+=new EventHandler(albumView.leaveAlbumMenuItem_Click);
            addCommentAlbumMenuItem.Click+=new EventHandler(albumView.addCommentAlbumMenuItem_Click);

            // Clicked links in the comments pane pass through comments_LinkClicked, which opens
            // only some schemes.
            commentsRichTextBox.LinkClicked+=new System.Windows.Forms.LinkClickedEventHandler(comments_LinkClicked);
 
            // The album menu items are cloned for the context menu because a MenuItem can belong
            // to only one menu. Clones copy Click handlers, so the albumView handlers above must
            // be attached before this point.
            MenuItem[] clonedAlbumMenu = new System.Windows.Forms.MenuItem[albumMenu.MenuItems.Count];
            int i = 0;
            // add album menu
            foreach (MenuItem item in albumMenu.MenuItems)
                clonedAlbumMenu[i++] = item.CloneMenu();
            // The clones keep the Album menu order, so a context menu index means the same item as
            // the matching Album menu index.
            albumList.ContextMenu = new ContextMenu(clonedAlbumMenu);
            // Both menus share one Popup handler, which tells them apart by sender; the context
            // menu's items are addressed by index, so the Album menu order set in
            // InitializeComponent matters.
            albumList.ContextMenu.Popup += new EventHandler(albumMenu_Popup);

            // The User menu is cloned the same way, so the shared context menu keeps its order:
            // chat, always accept, delete, send reminder.
            MenuItem[] clonedUserMenu = new System.Windows.Forms.MenuItem[userMenu.MenuItems.Count];
            i = 0;
            // add user menu
            foreach (MenuItem item in userMenu.MenuItems)
                clonedUserMenu[i++] = item.CloneMenu();
            // One context menu is shared by both user lists; userMenu_Popup relies on
            // lastListViewClicked to know which list it is for.
            ContextMenu userMenu1 = new ContextMenu(clonedUserMenu);
            onlineUsersListView.ContextMenu = userMenu1;
            onlineUsersListView.ContextMenu.Popup += new EventHandler(userMenu_Popup);
            offlineUsersListView.ContextMenu = userMenu1;
            offlineUsersListView.ContextMenu.Popup += new EventHandler(userMenu_Popup);
            // Ascending order keeps names alphabetical; each handler that adds a name calls Sort
            // again.
            onlineUsersListView.Sorting = SortOrder.Ascending;
            offlineUsersListView.Sorting = SortOrder.Ascending;

            // Starts pointing at the online list so menu handlers that read it never see null
            // before the first click.
            lastListViewClicked = onlineUsersListView;
            
            // A saved zoom of 0 means none was stored, so the track bar keeps its designer value
            // of 136.
            int iconZoom = IO.GetRegInt("IconZoom", 0);
            if (iconZoom!=0)
                ipTrackBar.Value = iconZoom;

            // Pushes the starting zoom into the view whether it was restored or is the default.
            albumView.IconSize = ipTrackBar.Value;
		}
		
		/// <summary>
		/// Restores window and splitter geometry saved by MainWindow_Load's counterpart in
		/// MainWindow_Closing, then wires events for online use or falls back to the saved album
		/// list when there is no server.
		/// </summary>
		private void MainWindow_Load(object sender, System.EventArgs e) {
            // layout window
            string wx = IO.GetReg("WindowX"); 
            // Geometry is restored only if WindowX was ever saved; the other keys are assumed
            // present once it is, and int.Parse throws if any is missing or not a number. Negative
            // positions are pulled to 0 and sizes to at least the form's minimum, so a window
            // saved off-screen to the left or top reappears.
            if (wx.Length>0) {
                int x = int.Parse(wx);
                int y = int.Parse(IO.GetReg("WindowY"));
                x = (x<0) ? 0 : x;
                y = (y<0) ? 0 : y;
                Location = new Point(x,y);
                int w = int.Parse(IO.GetReg("WindowWidth"));
                int h = int.Parse(IO.GetReg("WindowHeight"));
                w = (w<this.MinimumSize.Width) ? this.MinimumSize.Width : w;
                h = (h<this.MinimumSize.Height) ? this.MinimumSize.Height : h;
                this.Size = new Size(w, h);

                // Splitters are held to their MinSize, 90 for the horizontal one and 150 for the
                // vertical one, so a stored 0 still leaves both panes visible.
                int hs = int.Parse(IO.GetReg("HSplitter"));
                int vs = int.Parse(IO.GetReg("VSplitter"));
                h_splitter.SplitPosition = (hs<h_splitter.MinSize) ? h_splitter.MinSize : hs;
                v_splitter.SplitPosition = (vs<v_splitter.MinSize) ? v_splitter.MinSize : vs;
            }

            // mIsConnected was set in the constructor from whether an HTTP server exists; the else
            // branch below has no Jabber or HTTP wiring at all.
            if (mIsConnected) {
			    // connect the dot elements up on the GUI thread
                mJabberClient.InvokeControl = this;
                // Incoming chat messages open or reuse a chat window through
                // jabberClient_OnMessage.
                mJabberClient.OnMessage += new MessageHandler(this.jabberClient_OnMessage);

                // 300000 ms is 5 minutes without input before the idle state flips.
                int timeout = 300000;  // 5 minutes
                mIdle = new Idle(timeout);
                mIdle.IdleStateChanged += new Idle.IdleHandler(Idle_IdleStateChanged);
			
                // The title shows the signed-in username.
                this.Text = "VelveTia: "+mJabberClient.User;
                statusBar.Text = "Connected.";
			
                // The users manager is built before the album manager and sync controller, since
                // the sync controller takes both managers.
                mUsersManager = new UsersManager(mJabberClient);		
                mUsersManager.UserLoggedIn += new UsersManager.UserHandler(UsersManager_UserLoggedIn);
                mUsersManager.UserLoggedOut += new UsersManager.UserLoggedOutHandler(UsersManager_UserLoggedOut);
                mUsersManager.UserChangedStatus += new UsersManager.UserHandler(UsersManager_UserChangedStatus);

                // Both transfer directions report to Http_FileComplete, which tells them apart by
                // args.inbound.
                mHttpClient.InvokeControl = this;
                mHttpClient.HttpClientComplete += new ProgressHandler(Http_FileComplete);
                mHttpServer.InvokeControl = this;
                mHttpServer.HttpServerComplete += new ProgressHandler(Http_FileComplete);
			
                mAlbumsManager = new AlbumManager(mJabberClient);
                mAlbumsManager.AlbumAdded += new AlbumManager.AlbumHandler(AlbumsManager_AlbumAdded);
                mAlbumsManager.MemberJoinedAlbum += new AlbumManager.AlbumUserHandler(AlbumsManager_MemberJoinedAlbum);
                mAlbumsManager.MemberLeftAlbum += new AlbumManager.AlbumUserHandler(AlbumsManager_MemberLeftAlbum);
                // Remote and local file changes share one handler here, which updates the list
                // row, last-modified time and status bar.
                mAlbumsManager.RemoteFilesChanged += new AlbumManager.FilesChangedHandler(AlbumsManager_FilesChanged);
                mAlbumsManager.LocalFilesChanged += new AlbumManager.FilesChangedHandler(AlbumsManager_FilesChanged);
                // Both this window and the album view listen to the same two file events; this
                // window refreshes the list row and status bar, the view redraws pictures.
                mAlbumsManager.RemoteFilesChanged += new AlbumManager.FilesChangedHandler(albumView.AlbumsManager_FilesChanged);
                mAlbumsManager.LocalFilesChanged += new AlbumManager.FilesChangedHandler(albumView.AlbumsManager_FilesChanged);
                mAlbumsManager.UserInvited += new AlbumManager.AlbumUserHandler(AlbumsManager_UserInvited);
			
                // Built last because it needs every connection and both managers; it is only
                // started at the end of TimeCallback.
                mSyncController = new SyncController(mJabberClient, mHttpClient, mHttpServer, mUsersManager, mAlbumsManager);
                mSyncController.RemoteFileDeleted+=new SyncController.RemoteFileDeletedEvent(SyncController_RemoteFileDeleted);
                mSyncController.RemoteCaptionChanged+=new SyncController.RemoteCaptionChangedEvent(SyncController_RemoteCaptionChanged);
                // Caption edits made in the album view go straight to the sync controller.
                albumView.LocalCaptionChanged+=new IconView.IconViewCaptionChangedEventHandler(mSyncController.AlbumView_LocalCaptionChanged);
                albumView.IconViewSelectedIndexChanged+=new EventHandler(AlbumView_IconViewSelectedIndexChanged);

                // Clicking the new-picture notice opens that picture in a picture window.
                NotifyPictureForm.Instance().PictureClick+=new NotifyPictureForm.PictureClickedHandler(NotifyPictureClicked);
                // Starts the chain roster, then albums, then server time; each callback issues the
                // next request, and sync starts only at the end of TimeCallback.
                StartServerHandshakeSequence();
            }
            else {
                // Offline start: the album list comes only from the Albums.xml saved by a previous
                // online run. If it cannot be loaded the application is told to exit, but this
                // method still carries on with aq left null.
                AlbumQuery aq = null;
                // Albums.xml is written by SaveAlbumsNode during an earlier online handshake.
                try {
                    aq = (AlbumQuery)IO.LoadXmlNode(Path.Combine(IO.AppRootDir, "Albums.xml"));
                } catch {
                    MessageBox.Show("You have no net connection and have never run on this machine.",
                        "VelveTia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    Application.Exit();
                    Application.ExitThread();
                }
                
                // The album manager gets no Jabber client here, so only AlbumAdded is wired;
                // membership and file events are never raised offline.
                mAlbumsManager = new AlbumManager(null);
                mAlbumsManager.AlbumAdded += new AlbumManager.AlbumHandler(AlbumsManager_AlbumAdded);                
                albumView.IconViewSelectedIndexChanged+=new EventHandler(AlbumView_IconViewSelectedIndexChanged);

                // Album creation and the online help button do nothing useful offline, so both are
                // disabled.
                toolBar.Buttons[(int)Tool.newalbum].Enabled = false;
                toolBar.Buttons[(int)Tool.help].Enabled = false;
                toolBar.Invalidate();

                // The Welcome album is added before the saved albums so it is always present even
                // with an empty saved list.
                AlbumElement welcomeAlbum = new AlbumElement("VelveTia", "Welcome", false);
                mAlbumsManager.AddAlbum(welcomeAlbum);
                mAlbumsManager.SetAlbumsNode(aq);
                // Selecting row 0 fires albumList_SelectedIndexChanged, which makes that album the
                // preview album.
                if (albumList.Items.Count>0) {
                     albumList.Items[0].Selected = true;
                     albumList.Items[0].EnsureVisible();
                }

                Log.Message("VelveTia is Offline", "You can only view existing Albums", LogType.all);
                // Offline the startup link is handled at once; there is no handshake to wait for.
                if (mCommandLineArg != null)
                    ParseVelveTiaUrl(mCommandLineArg);
            }
		}
		
		/// <summary>
		/// Called when the server connection drops: all user and album state is cleared so a later
		/// handshake can rebuild it from scratch without duplicates.
		/// </summary>
		public void Disconnected() {
            // Disconnected clears the managers and all list and view state; a later Reconnected
            // reruns the whole handshake to fill them again.
            mUsersManager.Clear();
            mAlbumsManager.Clear();
            onlineUsersListView.Items.Clear();
            onlineUsersListView.Invalidate();
            offlineUsersListView.Items.Clear();
            offlineUsersListView.Invalidate();
            albumList.Items.Clear();
            albumList.Invalidate();
            // With the preview album null, UpdateSelectedAlbumListItem does nothing until a row is
            // selected again.
            mPreviewAlbum = null;
            albumView.Album = null;
            albumView.Invalidate();
            Log.Progress.Clear();
            mHttpClient.Clear();

            // Only the buttons that need the server are disabled; Reconnected enables the same
            // three again.
            toolBar.Buttons[(int)Tool.newalbum].Enabled = false;
            toolBar.Buttons[(int)Tool.invite].Enabled = false;
            toolBar.Buttons[(int)Tool.tellafriend].Enabled = false;
		    
            mIsConnected = false;
            detailsRichTextBox.Text = "";
            statusBar.Text = "Lost Server Connection.";
			
            Log.Message("Disconnected!", "", LogType.all);
		}

        /// <summary>
        /// Reconnect reruns the full handshake; Disconnected must have cleared the lists first, or
        /// roster and album entries would be added twice.
        /// </summary>
        public void Reconnected() {
            statusBar.Text = "Reconnected to Server.";
            mIsConnected=true;
            toolBar.Buttons[(int)Tool.newalbum].Enabled = true;
            toolBar.Buttons[(int)Tool.invite].Enabled = true;
            toolBar.Buttons[(int)Tool.tellafriend].Enabled = true;
            StartServerHandshakeSequence();            
        }

		/// <summary>
		/// Sends the roster query, the first link of the handshake chain; the tracker matches the
		/// reply to this request and calls the given callback with the null data.
		/// </summary>
		void StartServerHandshakeSequence() {
			Debug.WriteLine("StartServerHandshakeSequence");
            mJabberClient.Tracker.BeginIQ(new IPRosterIQ(mJabberClient.Document), 
                new IqCB(this.IPRosterCallback), null );
		}
		
		/// <summary>
		/// Fills the offline list from the roster; everyone starts offline and moves to the online
		/// list when UsersManager reports a login. The signed-in user is kept out of the list but
		/// still passed to the users manager, which TimeCallback needs.
		/// </summary>
		void IPRosterCallback(object sender, IQ i, object data) {
            IPRosterQuery q = i.Query as IPRosterQuery;
            // Kept for the sign-in message logged in TimeCallback.
            mRegisteredDateTime = q.RegistrationTime;
			
			Debug.WriteLine("IPRosterCallback");
            // Child elements that are not roster entries are skipped by the null check.
            foreach(jabber.protocol.Element ee in q) {
                velvetia.protocol.IPRosterElement e = ee as velvetia.protocol.IPRosterElement;
                if (e != null) {
                    if (!e.Username.Equals(mJabberClient.User))
                        offlineUsersListView.Items.Add(e.Username, 
                            (int)UserIconStates.offline);
                    // Every roster entry, the signed-in user included, goes to the users manager.
                    mUsersManager.AddIPRosterElement(e);
                }
            }
            // Sorted once after the loop rather than after each add.
            offlineUsersListView.Sort();

            // Albums are requested only after the roster is loaded, so album membership can be
            // shown against known users.
            mJabberClient.Tracker.BeginIQ(new AlbumIQ(mJabberClient.Document),
                new IqCB(this.GetAlbumsCallback), null );
        }


        /// <summary>
        /// Second step of the handshake: stores and saves the server's album list, adds the locally
        /// built Welcome album and starts fetching its file list, selects the first row, handles
        /// any startup link, then asks the server for its time.
        /// </summary>
        void GetAlbumsCallback(object sender, IQ i, object data) {
            AlbumQuery q = i.Query as AlbumQuery;

            Debug.WriteLine("GetAlbumsCallback");
            // The server's album list is saved to disk so an offline start can show it later.
            mAlbumsManager.SetAlbumsNode(q);
            mAlbumsManager.SaveAlbumsNode();

            // The Welcome album is created locally on every login and its file list fetched over
            // HTTP.
            AlbumElement welcomeAlbum = new AlbumElement("VelveTia", "Welcome", false);
            mAlbumsManager.AddAlbum(welcomeAlbum);
            // The download runs asynchronously; its completion reaches Http_FileComplete, which
            // ignores .xml files other than Comment.xml.
            mHttpClient.AsyncGetUrlToFile("VelveTia", "http://www.velvetia.example/VelveTia/Welcome/Files.xml", Path.Combine(welcomeAlbum.Dir,"Files.xml"), 0, null, null);
            
             // Selecting row 0 makes it the preview album through albumList_SelectedIndexChanged.
             if (albumList.Items.Count > 0) {
             albumList.Items[0].Selected = true;
             albumList.Items[0].EnsureVisible();
             }
            // The start's link is handed over once, when the album list it is checked against is in.
            if (mCommandLineArg != null) {
                ParseVelveTiaUrl(mCommandLineArg);
                // Cleared so that a reconnect, which runs this callback again, does not handle the
                // same link twice.
                mCommandLineArg = null;
            }

            // The time query is sent to the server itself; its reply drives TimeCallback.
            jabber.protocol.iq.TimeIQ tiq = 
                    new jabber.protocol.iq.TimeIQ(mJabberClient.Document);
            tiq.To = mJabberClient.Server;
            mJabberClient.Tracker.BeginIQ(tiq, 
                new IqCB(this.TimeCallback), null );
		}

		/// <summary>
		/// Server time becomes the login time, which is part of the presence status string built by
		/// Visability, so presence can only be sent after this reply.
		/// </summary>
		void TimeCallback(object sender, IQ i, object data) {
            jabber.protocol.iq.Time q = i.Query as jabber.protocol.iq.Time;
            // Set before Visability is read below, because the login time is one of its parts.
            mLoginTime = q.UTC;
			
			Debug.WriteLine("TimeCallback");
			
			String vis = Visability;
            // The users manager must already hold an entry for the signed-in user, added from the
            // roster in IPRosterCallback.
            mMyPresence = mUsersManager[mJabberClient.User];
            // The signed-in user's own status entry is filled from the same string sent as
            // presence.
            mMyPresence.ParseStatus(vis);
            mMyPresence.Type = PresenceType.available;
			mMyPresence.Show = "chat";
			
            // Announces this client as available with the Visability string as its status text.
            mJabberClient.Presence(PresenceType.available, vis, null, 0);
			
            Log.Message("VelveTia is Online", 
                string.Format("Signed in as {0} and {1}\nMember Since {2}", mJabberClient.User, 
                mFirewallStatus, mRegisteredDateTime),
                LogType.all);
			// AlbumsManager_AlbumAdded skipped sorting while mMyPresence was null, so this one
			// sort covers every album added during the handshake.
			albumList.Sort();
            UpdateStatusBar();
			// Sync starts last, once roster, albums and presence are all in place.
			mSyncController.Start();
		}
		
        /// <summary>
        /// Restores a minimized window, shows it if Closing only hid it, and brings it to the
        /// front; ParseVelveTiaUrl calls it before acting on a link.
        /// </summary>
        public void ShowActivate(){
            WindowState = FormWindowState.Normal;
            if ( !Visible ) 
                Show();
            Activate();
        }

        /// <summary>
        /// Expects the custom scheme prefix and then exactly three slash-separated parts: owner,
        /// album name, ticket. For example owner1/Trip/t1 gives owner owner1, album Trip and ticket
        /// t1. A trailing slash adds a fourth, empty part and the link is rejected; owner1/Trip/
        /// gives an empty ticket.
        /// </summary>
        public void ParseVelveTiaUrl(string urlstr) {
            Log.Message("ParseVelveTiaUrl", "["+((urlstr!=null)?urlstr:"null")+"]", LogType.debug);
            string velvetiaScheme = "velvetia://";
            // A null string or a string with another prefix is only logged and otherwise ignored.
            if ((urlstr!=null)&&(urlstr.StartsWith(velvetiaScheme))) {
                string rest = urlstr.Substring(velvetiaScheme.Length);
                string[] parts = rest.Split('/');
                if (parts.Length!=3) {
                    Log.Message("Unparseable url: "+urlstr);
                    return;
                }
                string owner = parts[0];
                string album = parts[1];
                string ticket = parts[2];

                // The window is brought forward before the lookup, even when the album turns out
                // to be unknown.
                ShowActivate();
                // Albums are looked up by the key owner/album.
                AlbumElement ae = mAlbumsManager[owner+"/"+album];
                if (ae!=null) {
                    SelectAlbum(ae);
                } else {
                    // An unknown album with a ticket is treated as an invitation to it.
                    if (ticket.Length>0) {
                        ae = new AlbumElement(owner, album, false);
                        ae.Ticket=ticket;
                        mAlbumsManager.AddInvitation(ae);
                    } else {
                        Log.Message("Tried to switch to bogus album: "+urlstr);
                    }
                }
            }
        }

        /// <summary>
        /// Idle time is signalled by sending presence with show "xa", and "chat" on return.
        /// </summary>
        void Idle_IdleStateChanged(bool isIdle) {
            Log.Message(isIdle?"You're idle":"You're back!", "", LogType.all);
            try {
			    // The same Visability string is sent each time, so only the show value changes
			    // between idle and back.
			    mJabberClient.Presence(PresenceType.available, Visability, isIdle?"xa":"chat", 0);
            } catch (Exception) {
                // A new delegate for the same method and target compares equal, so this removes
                // the existing subscription and later idle changes send nothing.
                mIdle.IdleStateChanged-=new Idle.IdleHandler(Idle_IdleStateChanged);
                Debug.WriteLine("Idle_IdleStateChanged has tripped over a dead jabber connection.");
            }
        }
		
		/// <summary>
		/// Designer-built layout. The order of items added to the Album and User menus is what the
		/// popup handlers index by position, and both view menu items share one click handler that
		/// checks the item's text.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainWindow));
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.albumMenu = new System.Windows.Forms.MenuItem();
            this.wizardMenuItem = new System.Windows.Forms.MenuItem();
            this.newAlbumMenuItem = new System.Windows.Forms.MenuItem();
            this.inviteUserMenuItem = new System.Windows.Forms.MenuItem();
            this.tellAFriendMenuItem = new System.Windows.Forms.MenuItem();
            this.leaveAlbumMenuItem = new System.Windows.Forms.MenuItem();
            this.addPictureMenuItem = new System.Windows.Forms.MenuItem();
            this.addCommentAlbumMenuItem = new System.Windows.Forms.MenuItem();
            this.printMenuItem = new System.Windows.Forms.MenuItem();
            this.setScreenSaverMenuItem = new System.Windows.Forms.MenuItem();
            this.userMenu = new System.Windows.Forms.MenuItem();
            this.chatUserMenuItem = new System.Windows.Forms.MenuItem();
            this.acceptInvitationUserMenuItem = new System.Windows.Forms.MenuItem();
            this.deleteUserMenuItem = new System.Windows.Forms.MenuItem();
            this.sendEmailReminderMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenu = new System.Windows.Forms.MenuItem();
            this.cutMenuItem = new System.Windows.Forms.MenuItem();
            this.copyMenuItem = new System.Windows.Forms.MenuItem();
            this.pasteMenuItem = new System.Windows.Forms.MenuItem();
            this.deleteMenuItem = new System.Windows.Forms.MenuItem();
            this.viewMenu = new System.Windows.Forms.MenuItem();
            this.viewIconsMenuItem = new System.Windows.Forms.MenuItem();
            this.viewFilmStripMenuItem = new System.Windows.Forms.MenuItem();
            this.viewSlideShowMenuItem = new System.Windows.Forms.MenuItem();
            this.windowMenu = new System.Windows.Forms.MenuItem();
            this.progressMenuItem = new System.Windows.Forms.MenuItem();
            this.preferencesMenuItem = new System.Windows.Forms.MenuItem();
            this.helpMenu = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            this.velvetiaHelpMenuItem = new System.Windows.Forms.MenuItem();
            this.releaseNotesMenuItem = new System.Windows.Forms.MenuItem();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.v_splitter = new IPSplitter();
            this.albumList = new System.Windows.Forms.ListView();
            this.statusColumn = new System.Windows.Forms.ColumnHeader();
            this.nameColumn = new System.Windows.Forms.ColumnHeader();
            this.ownerColumn = new System.Windows.Forms.ColumnHeader();
            this.membersColumn = new System.Windows.Forms.ColumnHeader();
            this.picturesColumn = new System.Windows.Forms.ColumnHeader();
            this.lastModColumn = new System.Windows.Forms.ColumnHeader();
            this.addPictureDialog = new System.Windows.Forms.OpenFileDialog();
            this.collapsiblePanelBar = new Salamander.Windows.Forms.CollapsiblePanelBar();
            this.detailsPanel = new Salamander.Windows.Forms.CollapsiblePanel();
            this.detailsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.commentsPanel = new Salamander.Windows.Forms.CollapsiblePanel();
            this.addCommentButton = new System.Windows.Forms.Button();
            this.commentsRichTextBox = new System.Windows.Forms.RichTextBox();
            this.offlineUsersPanel = new Salamander.Windows.Forms.CollapsiblePanel();
            this.offlineUsersListView = new System.Windows.Forms.ListView();
            this.offlineUsersColumn = new System.Windows.Forms.ColumnHeader();
            this.usersImageList = new System.Windows.Forms.ImageList(this.components);
            this.onlineUsersPanel = new Salamander.Windows.Forms.CollapsiblePanel();
            this.onlineUsersListView = new System.Windows.Forms.ListView();
            this.onlineUsersColumn = new System.Windows.Forms.ColumnHeader();
            this.rightSidePanel = new System.Windows.Forms.Panel();
            this.albumView = new AlbumView();
            this.h_splitter = new IPSplitter();
            this.panel1 = new System.Windows.Forms.Panel();
            this.progressButton = new ProgressButton();
            this.toolBar = new IPToolbar();
            this.ipTrackBar = new IPTrackBar();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.collapsiblePanelBar)).BeginInit();
            this.collapsiblePanelBar.SuspendLayout();
            this.detailsPanel.SuspendLayout();
            this.commentsPanel.SuspendLayout();
            this.offlineUsersPanel.SuspendLayout();
            this.onlineUsersPanel.SuspendLayout();
            this.rightSidePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.albumMenu,
            this.userMenu,
            this.editMenu,
            this.viewMenu,
            this.windowMenu,
            this.helpMenu});
            // 
            // albumMenu
            // 
            this.albumMenu.Index = 0;
            this.albumMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.wizardMenuItem,
            this.newAlbumMenuItem,
            this.inviteUserMenuItem,
            this.tellAFriendMenuItem,
            this.leaveAlbumMenuItem,
            this.addPictureMenuItem,
            this.addCommentAlbumMenuItem,
            this.printMenuItem,
            this.setScreenSaverMenuItem});
            this.albumMenu.Text = "Album";
            this.albumMenu.Popup += new System.EventHandler(this.albumMenu_Popup);
            // 
            // wizardMenuItem
            // 
            this.wizardMenuItem.Index = 0;
            this.wizardMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlN;
            this.wizardMenuItem.Text = "Wizard...";
            this.wizardMenuItem.Click += new System.EventHandler(this.wizardMenuItem_Click);
            // 
            // newAlbumMenuItem
            // 
            this.newAlbumMenuItem.Index = 1;
            this.newAlbumMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftN;
            this.newAlbumMenuItem.Text = "New Album...";
            this.newAlbumMenuItem.Click += new System.EventHandler(this.newAlbumMenuItem_Click);
            // 
            // inviteUserMenuItem
            // 
            this.inviteUserMenuItem.Index = 2;
            this.inviteUserMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlI;
            this.inviteUserMenuItem.Text = "Invite User...";
            // 
            // tellAFriendMenuItem
            // 
            this.tellAFriendMenuItem.Index = 3;
            this.tellAFriendMenuItem.Text = "Tell a Friend...";
            this.tellAFriendMenuItem.Click += new System.EventHandler(this.tellAFriendMenuItem_Click);
            // 
            // leaveAlbumMenuItem
            // 
            this.leaveAlbumMenuItem.Index = 4;
            this.leaveAlbumMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlDel;
            this.leaveAlbumMenuItem.Text = "Leave Album";
            // 
            // addPictureMenuItem
            // 
            this.addPictureMenuItem.Index = 5;
            this.addPictureMenuItem.Shortcut = System.Windows.Forms.Shortcut.Ins;
            this.addPictureMenuItem.Text = "Add Pictures...";
            this.addPictureMenuItem.Click += new System.EventHandler(this.addPictureMenuItem_Click);
            // 
            // addCommentAlbumMenuItem
            // 
            this.addCommentAlbumMenuItem.Index = 6;
            this.addCommentAlbumMenuItem.Text = "Add Comment...";
            // 
            // printMenuItem
            // 
            this.printMenuItem.Index = 7;
            this.printMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
            this.printMenuItem.Text = "Print...";
            this.printMenuItem.Click += new System.EventHandler(this.print_Click);
            // 
            // setScreenSaverMenuItem
            // 
            this.setScreenSaverMenuItem.Index = 8;
            this.setScreenSaverMenuItem.Text = "Set Screen Saver";
            this.setScreenSaverMenuItem.Click += new System.EventHandler(this.setScreenSaverMenuItem_Click);
            // 
            // userMenu
            // 
            this.userMenu.Index = 1;
            this.userMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.chatUserMenuItem,
            this.acceptInvitationUserMenuItem,
            this.deleteUserMenuItem,
            this.sendEmailReminderMenuItem});
            this.userMenu.Text = "User";
            this.userMenu.Popup += new System.EventHandler(this.userMenu_Popup);
            // 
            // chatUserMenuItem
            // 
            this.chatUserMenuItem.Index = 0;
            this.chatUserMenuItem.Text = "Chat...";
            this.chatUserMenuItem.Click += new System.EventHandler(this.chatUserMenuItem_Click);
            // 
            // acceptInvitationUserMenuItem
            // 
            this.acceptInvitationUserMenuItem.Index = 1;
            this.acceptInvitationUserMenuItem.Text = "Always Accept Invitations";
            this.acceptInvitationUserMenuItem.Click += new System.EventHandler(this.acceptInvitationUserMenuItem_Click);
            // 
            // deleteUserMenuItem
            // 
            this.deleteUserMenuItem.Index = 2;
            this.deleteUserMenuItem.Text = "Delete";
            this.deleteUserMenuItem.Click += new System.EventHandler(this.deleteUserMenuItem_Click);
            // 
            // sendEmailReminderMenuItem
            // 
            this.sendEmailReminderMenuItem.Index = 3;
            this.sendEmailReminderMenuItem.Text = "Send Email Reminder...";
            this.sendEmailReminderMenuItem.Click += new System.EventHandler(this.sendEmailReminderMenuItem_Click);
            // 
            // editMenu
            // 
            this.editMenu.Index = 2;
            this.editMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.cutMenuItem,
            this.copyMenuItem,
            this.pasteMenuItem,
            this.deleteMenuItem});
            this.editMenu.Text = "Edit";
            this.editMenu.Popup += new System.EventHandler(this.editMenu_Popup);
            // 
            // cutMenuItem
            // 
            this.cutMenuItem.Index = 0;
            this.cutMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
            this.cutMenuItem.Text = "Cut";
            this.cutMenuItem.Click += new System.EventHandler(this.cutMenuItem_Click);
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Index = 1;
            this.copyMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
            this.copyMenuItem.Text = "Copy";
            this.copyMenuItem.Click += new System.EventHandler(this.copyMenuItem_Click);
            // 
            // pasteMenuItem
            // 
            this.pasteMenuItem.Index = 2;
            this.pasteMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlV;
            this.pasteMenuItem.Text = "Paste";
            this.pasteMenuItem.Click += new System.EventHandler(this.pasteMenuItem_Click);
            // 
            // deleteMenuItem
            // 
            this.deleteMenuItem.Index = 3;
            this.deleteMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.Click += new System.EventHandler(this.deleteMenuItem_Click);
            // 
            // viewMenu
            // 
            this.viewMenu.Index = 3;
            this.viewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.viewIconsMenuItem,
            this.viewFilmStripMenuItem,
            this.viewSlideShowMenuItem});
            this.viewMenu.Text = "View";
            // 
            // viewIconsMenuItem
            // 
            this.viewIconsMenuItem.Checked = true;
            this.viewIconsMenuItem.Index = 0;
            this.viewIconsMenuItem.RadioCheck = true;
            this.viewIconsMenuItem.Text = "Icons";
            this.viewIconsMenuItem.Click += new System.EventHandler(this.viewIconsMenuItem_Click);
            // 
            // viewFilmStripMenuItem
            // 
            this.viewFilmStripMenuItem.Index = 1;
            this.viewFilmStripMenuItem.RadioCheck = true;
            this.viewFilmStripMenuItem.Text = "Film Strip";
            this.viewFilmStripMenuItem.Click += new System.EventHandler(this.viewIconsMenuItem_Click);
            // 
            // viewSlideShowMenuItem
            // 
            this.viewSlideShowMenuItem.Index = 2;
            this.viewSlideShowMenuItem.Text = "Slide Show...";
            this.viewSlideShowMenuItem.Click += new System.EventHandler(this.slideShowMenuItem_Click);
            // 
            // windowMenu
            // 
            this.windowMenu.Index = 4;
            this.windowMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.progressMenuItem,
            this.preferencesMenuItem});
            this.windowMenu.Text = "Window";
            // 
            // progressMenuItem
            // 
            this.progressMenuItem.Index = 0;
            this.progressMenuItem.Text = "Progress...";
            this.progressMenuItem.Click += new System.EventHandler(this.progressMenuItem_Click);
            // 
            // preferencesMenuItem
            // 
            this.preferencesMenuItem.Index = 1;
            this.preferencesMenuItem.Text = "Preferences...";
            this.preferencesMenuItem.Click += new System.EventHandler(this.preferencesMenuItem_Click);
            // 
            // helpMenu
            // 
            this.helpMenu.Index = 5;
            this.helpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.aboutMenuItem,
            this.velvetiaHelpMenuItem,
            this.releaseNotesMenuItem});
            this.helpMenu.Text = "Help";
            // 
            // aboutMenuItem
            // 
            this.aboutMenuItem.Index = 0;
            this.aboutMenuItem.Text = "About...";
            this.aboutMenuItem.Click += new System.EventHandler(this.aboutMenuItem_Click);
            // 
            // velvetiaHelpMenuItem
            // 
            this.velvetiaHelpMenuItem.Index = 1;
            this.velvetiaHelpMenuItem.Text = "VelveTia Help";
            this.velvetiaHelpMenuItem.Click += new System.EventHandler(this.velvetiaHelpMenuItem_Click);
            // 
            // releaseNotesMenuItem
            // 
            this.releaseNotesMenuItem.Index = 2;
            this.releaseNotesMenuItem.Text = "Release Notes...";
            this.releaseNotesMenuItem.Click += new System.EventHandler(this.releaseNotesMenuItem_Click);
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 603);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(751, 22);
            this.statusBar.TabIndex = 0;
            // 
            // v_splitter
            // 
            this.v_splitter.BackColor = System.Drawing.SystemColors.Control;
            this.v_splitter.Location = new System.Drawing.Point(150, 42);
            this.v_splitter.MinExtra = 150;
            this.v_splitter.MinSize = 150;
            this.v_splitter.Name = "v_splitter";
            this.v_splitter.Size = new System.Drawing.Size(6, 561);
            this.v_splitter.TabIndex = 2;
            this.v_splitter.TabStop = false;
            // 
            // albumList
            // 
            this.albumList.AllowDrop = true;
            this.albumList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.statusColumn,
            this.nameColumn,
            this.ownerColumn,
            this.membersColumn,
            this.picturesColumn,
            this.lastModColumn});
            this.albumList.Dock = System.Windows.Forms.DockStyle.Top;
            this.albumList.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.albumList.FullRowSelect = true;
            this.albumList.GridLines = true;
            this.albumList.HideSelection = false;
            this.albumList.MultiSelect = false;
            this.albumList.Name = "albumList";
            this.albumList.Size = new System.Drawing.Size(595, 90);
            this.albumList.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.albumList.TabIndex = 1;
            this.albumList.View = System.Windows.Forms.View.Details;
            this.albumList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.albumList_KeyDown);
            this.albumList.Layout += new System.Windows.Forms.LayoutEventHandler(this.albumList_Layout);
            this.albumList.DragOver += new System.Windows.Forms.DragEventHandler(this.albumList_DragOver);
            this.albumList.DragDrop += new System.Windows.Forms.DragEventHandler(this.albumList_DragDrop);
            this.albumList.DragEnter += new System.Windows.Forms.DragEventHandler(this.albumList_DragEnter);
            this.albumList.SelectedIndexChanged += new System.EventHandler(this.albumList_SelectedIndexChanged);
            // 
            // statusColumn
            // 
            this.statusColumn.Text = "Status";
            this.statusColumn.Width = 129;
            // 
            // nameColumn
            // 
            this.nameColumn.Text = "Name";
            this.nameColumn.Width = 106;
            // 
            // ownerColumn
            // 
            this.ownerColumn.Text = "Owner";
            // 
            // membersColumn
            // 
            this.membersColumn.Text = "Members";
            // 
            // picturesColumn
            // 
            this.picturesColumn.Text = "Pictures";
            // 
            // lastModColumn
            // 
            this.lastModColumn.Text = "Last Modified";
            this.lastModColumn.Width = 130;
            // 
            // addPictureDialog
            // 
            this.addPictureDialog.Multiselect = true;
            // 
            // collapsiblePanelBar
            // 
            this.collapsiblePanelBar.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(118)), ((System.Byte)(153)), ((System.Byte)(227)));
            this.collapsiblePanelBar.Border = 8;
            this.collapsiblePanelBar.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.detailsPanel,
            this.commentsPanel,
            this.offlineUsersPanel,
            this.onlineUsersPanel});
            this.collapsiblePanelBar.Dock = System.Windows.Forms.DockStyle.Left;
            this.collapsiblePanelBar.Location = new System.Drawing.Point(0, 42);
            this.collapsiblePanelBar.Name = "collapsiblePanelBar";
            this.collapsiblePanelBar.Size = new System.Drawing.Size(150, 561);
            this.collapsiblePanelBar.Spacing = 8;
            this.collapsiblePanelBar.TabIndex = 10;
            this.collapsiblePanelBar.Resize += new System.EventHandler(this.collapsiblePanelBar_Resize);
            // 
            // detailsPanel
            // 
            this.detailsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detailsPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.detailsPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.detailsRichTextBox});
            this.detailsPanel.EndColour = System.Drawing.Color.FromArgb(((System.Byte)(198)), ((System.Byte)(211)), ((System.Byte)(247)));
            this.detailsPanel.Image = null;
            this.detailsPanel.Location = new System.Drawing.Point(8, 404);
            this.detailsPanel.Name = "detailsPanel";
            this.detailsPanel.PanelState = Salamander.Windows.Forms.PanelState.Maximised;
            this.detailsPanel.Size = new System.Drawing.Size(134, 148);
            this.detailsPanel.StartColour = System.Drawing.Color.White;
            this.detailsPanel.TabIndex = 5;
            this.detailsPanel.TitleFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.detailsPanel.TitleFontColour = System.Drawing.Color.Navy;
            this.detailsPanel.TitleText = "Details";
            // 
            // detailsRichTextBox
            // 
            this.detailsRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.detailsRichTextBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.detailsRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.detailsRichTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.detailsRichTextBox.Location = new System.Drawing.Point(2, 26);
            this.detailsRichTextBox.Name = "detailsRichTextBox";
            this.detailsRichTextBox.ReadOnly = true;
            this.detailsRichTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.detailsRichTextBox.Size = new System.Drawing.Size(130, 120);
            this.detailsRichTextBox.TabIndex = 6;
            this.detailsRichTextBox.TabStop = false;
            this.detailsRichTextBox.Text = "";
            // 
            // commentsPanel
            // 
            this.commentsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commentsPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.commentsPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.addCommentButton,
            this.commentsRichTextBox});
            this.commentsPanel.EndColour = System.Drawing.Color.FromArgb(((System.Byte)(199)), ((System.Byte)(212)), ((System.Byte)(247)));
            this.commentsPanel.Image = null;
            this.commentsPanel.Location = new System.Drawing.Point(8, 248);
            this.commentsPanel.Name = "commentsPanel";
            this.commentsPanel.PanelState = Salamander.Windows.Forms.PanelState.Maximised;
            this.commentsPanel.Size = new System.Drawing.Size(134, 148);
            this.commentsPanel.StartColour = System.Drawing.Color.White;
            this.commentsPanel.TabIndex = 4;
            this.commentsPanel.TitleFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.commentsPanel.TitleFontColour = System.Drawing.Color.Navy;
            this.commentsPanel.TitleText = "Comments";
            // 
            // addCommentButton
            // 
            this.addCommentButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.addCommentButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.addCommentButton.Location = new System.Drawing.Point(92, 4);
            this.addCommentButton.Name = "addCommentButton";
            this.addCommentButton.Size = new System.Drawing.Size(18, 18);
            this.addCommentButton.TabIndex = 8;
            this.addCommentButton.Text = "+";
            // 
            // commentsRichTextBox
            // 
            this.commentsRichTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commentsRichTextBox.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.commentsRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.commentsRichTextBox.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.commentsRichTextBox.Location = new System.Drawing.Point(0, 26);
            this.commentsRichTextBox.Name = "commentsRichTextBox";
            this.commentsRichTextBox.ReadOnly = true;
            this.commentsRichTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.commentsRichTextBox.Size = new System.Drawing.Size(130, 120);
            this.commentsRichTextBox.TabIndex = 7;
            this.commentsRichTextBox.TabStop = false;
            this.commentsRichTextBox.Text = "";
            // 
            // offlineUsersPanel
            // 
            this.offlineUsersPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.offlineUsersPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.offlineUsersPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.offlineUsersListView});
            this.offlineUsersPanel.EndColour = System.Drawing.Color.FromArgb(((System.Byte)(198)), ((System.Byte)(211)), ((System.Byte)(247)));
            this.offlineUsersPanel.Image = null;
            this.offlineUsersPanel.Location = new System.Drawing.Point(8, 128);
            this.offlineUsersPanel.Name = "offlineUsersPanel";
            this.offlineUsersPanel.PanelState = Salamander.Windows.Forms.PanelState.Maximised;
            this.offlineUsersPanel.Size = new System.Drawing.Size(134, 112);
            this.offlineUsersPanel.StartColour = System.Drawing.Color.White;
            this.offlineUsersPanel.TabIndex = 1;
            this.offlineUsersPanel.TitleFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.offlineUsersPanel.TitleFontColour = System.Drawing.Color.Navy;
            this.offlineUsersPanel.TitleText = "Offline Users";
            // 
            // offlineUsersListView
            // 
            this.offlineUsersListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.offlineUsersListView.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.offlineUsersListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.offlineUsersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.offlineUsersColumn});
            this.offlineUsersListView.Font = new System.Drawing.Font("Tahoma", 9F);
            this.offlineUsersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.offlineUsersListView.Location = new System.Drawing.Point(2, 26);
            this.offlineUsersListView.MultiSelect = false;
            this.offlineUsersListView.Name = "offlineUsersListView";
            this.offlineUsersListView.Size = new System.Drawing.Size(130, 84);
            this.offlineUsersListView.SmallImageList = this.usersImageList;
            this.offlineUsersListView.TabIndex = 5;
            this.offlineUsersListView.View = System.Windows.Forms.View.Details;
            this.offlineUsersListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.onlineUsersListView_KeyDown);
            this.offlineUsersListView.Click += new System.EventHandler(this.usersListView_Click);
            this.offlineUsersListView.DoubleClick += new System.EventHandler(this.onlineUsersListView_DoubleClick);
            this.offlineUsersListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onlineUsersListView_MouseMove);
            // 
            // offlineUsersColumn
            // 
            this.offlineUsersColumn.Text = "username";
            this.offlineUsersColumn.Width = 120;
            // 
            // usersImageList
            // 
            this.usersImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.usersImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.usersImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("usersImageList.ImageStream")));
            this.usersImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // onlineUsersPanel
            // 
            this.onlineUsersPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.onlineUsersPanel.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.onlineUsersPanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.onlineUsersListView});
            this.onlineUsersPanel.EndColour = System.Drawing.Color.FromArgb(((System.Byte)(198)), ((System.Byte)(211)), ((System.Byte)(247)));
            this.onlineUsersPanel.Image = null;
            this.onlineUsersPanel.Location = new System.Drawing.Point(8, 8);
            this.onlineUsersPanel.Name = "onlineUsersPanel";
            this.onlineUsersPanel.PanelState = Salamander.Windows.Forms.PanelState.Maximised;
            this.onlineUsersPanel.Size = new System.Drawing.Size(134, 112);
            this.onlineUsersPanel.StartColour = System.Drawing.Color.White;
            this.onlineUsersPanel.TabIndex = 0;
            this.onlineUsersPanel.TitleFont = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.onlineUsersPanel.TitleFontColour = System.Drawing.Color.Navy;
            this.onlineUsersPanel.TitleText = "Online Users";
            // 
            // onlineUsersListView
            // 
            this.onlineUsersListView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.onlineUsersListView.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(214)), ((System.Byte)(223)), ((System.Byte)(247)));
            this.onlineUsersListView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.onlineUsersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.onlineUsersColumn});
            this.onlineUsersListView.Font = new System.Drawing.Font("Tahoma", 9F);
            this.onlineUsersListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.onlineUsersListView.Location = new System.Drawing.Point(2, 26);
            this.onlineUsersListView.MultiSelect = false;
            this.onlineUsersListView.Name = "onlineUsersListView";
            this.onlineUsersListView.Size = new System.Drawing.Size(130, 84);
            this.onlineUsersListView.SmallImageList = this.usersImageList;
            this.onlineUsersListView.TabIndex = 4;
            this.onlineUsersListView.View = System.Windows.Forms.View.Details;
            this.onlineUsersListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.onlineUsersListView_KeyDown);
            this.onlineUsersListView.Click += new System.EventHandler(this.usersListView_Click);
            this.onlineUsersListView.DoubleClick += new System.EventHandler(this.onlineUsersListView_DoubleClick);
            this.onlineUsersListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onlineUsersListView_MouseMove);
            // 
            // onlineUsersColumn
            // 
            this.onlineUsersColumn.Text = "";
            this.onlineUsersColumn.Width = 120;
            // 
            // rightSidePanel
            // 
            this.rightSidePanel.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.albumView,
            this.h_splitter,
            this.albumList});
            this.rightSidePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rightSidePanel.Location = new System.Drawing.Point(156, 42);
            this.rightSidePanel.Name = "rightSidePanel";
            this.rightSidePanel.Size = new System.Drawing.Size(595, 561);
            this.rightSidePanel.TabIndex = 11;
            // 
            // albumView
            // 
            this.albumView.Album = null;
            this.albumView.DisplayMode = AlbumView.DisplayModes.none;
            this.albumView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.albumView.Location = new System.Drawing.Point(0, 96);
            this.albumView.Name = "albumView";
            this.albumView.Size = new System.Drawing.Size(595, 465);
            this.albumView.TabIndex = 2;
            // 
            // h_splitter
            // 
            this.h_splitter.BackColor = System.Drawing.SystemColors.Control;
            this.h_splitter.Dock = System.Windows.Forms.DockStyle.Top;
            this.h_splitter.Location = new System.Drawing.Point(0, 90);
            this.h_splitter.MinExtra = 90;
            this.h_splitter.MinSize = 90;
            this.h_splitter.Name = "h_splitter";
            this.h_splitter.Size = new System.Drawing.Size(595, 6);
            this.h_splitter.TabIndex = 5;
            this.h_splitter.TabStop = false;
            // 
            // panel1
            // 
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.progressButton,
            this.toolBar});
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(751, 42);
            this.panel1.TabIndex = 12;
            // 
            // progressButton
            // 
            this.progressButton.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("progressButton.BackgroundImage")));
            this.progressButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.progressButton.Location = new System.Drawing.Point(709, 0);
            this.progressButton.Name = "progressButton";
            this.progressButton.Size = new System.Drawing.Size(42, 42);
            this.progressButton.TabIndex = 11;
            this.progressButton.Click += new System.EventHandler(this.progressMenuItem_Click);
            // 
            // toolBar
            // 
            this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageListWithAlpha = null;
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(751, 25);
            this.toolBar.TabIndex = 10;
            this.toolBar.TextAlign = System.Windows.Forms.ToolBarTextAlign.Right;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // ipTrackBar
            // 
            this.ipTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.ipTrackBar.Location = new System.Drawing.Point(575, 605);
            this.ipTrackBar.Maximum = 256;
            this.ipTrackBar.Minimum = 16;
            this.ipTrackBar.Name = "ipTrackBar";
            this.ipTrackBar.Size = new System.Drawing.Size(160, 16);
            this.ipTrackBar.TabIndex = 14;
            this.ipTrackBar.Value = 136;
            this.ipTrackBar.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ipTrackBar_MouseUp);
            this.ipTrackBar.Scroll += new velvetia.client.IPTrackBar.TrackbarScrollEventHandler(this.ipTrackBar_Scroll);
            // 
            // MainWindow
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(751, 625);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.ipTrackBar,
            this.rightSidePanel,
            this.v_splitter,
            this.collapsiblePanelBar,
            this.panel1,
            this.statusBar});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.mainMenu;
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "MainWindow";
            this.Text = "VelveTia";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MainWindow_Closing);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.MainWindow_HelpRequested);
            ((System.ComponentModel.ISupportInitialize)(this.collapsiblePanelBar)).EndInit();
            this.collapsiblePanelBar.ResumeLayout(false);
            this.detailsPanel.ResumeLayout(false);
            this.commentsPanel.ResumeLayout(false);
            this.offlineUsersPanel.ResumeLayout(false);
            this.onlineUsersPanel.ResumeLayout(false);
            this.rightSidePanel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		protected override void Dispose(bool disposing) {
			if (disposing) {}
			base.Dispose(disposing);
		}

        /// <summary>
        /// Set by the constructor; the static accessors below read through it and throw if no
        /// window has been built yet.
        /// </summary>
        private static MainWindow sMainWindow;
        public static MainWindow Instance {
            get { return sMainWindow; }
        }

		/// <summary>
		/// The external address passed in at startup.
		/// </summary>
		public static string ExternalAddress {
            get { return Instance.mExternalIpAddr; }
        }
        public static JabberClient JabberClient {
            get { return Instance.mJabberClient; }
        }
        public static AlbumManager AlbumManager {
            get { return Instance.mAlbumsManager; }
        }
        /// <summary>
        /// Null before Load and in offline mode, since only the online branch of MainWindow_Load
        /// creates the users manager.
        /// </summary>
        public static UsersManager UsersManager {
            get { return Instance.mUsersManager; }
        }
        
		/// <summary>
		/// Neither tag nor body is escaped, so callers must pass text that is already valid markup.
		/// </summary>
		private string Wrap(string tag, string body) {
            return "<"+tag+">" + body + "</"+tag+">";
        }

		/// <summary>
		/// The style is placed inside single quotes, so it must not contain a single quote.
		/// </summary>
		private string Wrap(string tag, string body, string style) {
            return "<"+tag+" style='"+style+"'>" + body + "</"+tag+">";
        }
        
        /// <summary>
        /// An invitation changes the member and invitee lists shown in the details, so the
        /// previewed album is redrawn.
        /// </summary>
        private void AlbumsManager_UserInvited(object sender, string username, velvetia.protocol.AlbumElement album) {
            if (album == PreviewAlbum)
                ShowDetailsFor(album);
        }

        /// <summary>
        /// GetWindow is called with true and its result used directly, whereas UpdateImage passes
        /// false and allows for null.
        /// </summary>
        private void NotifyPictureClicked(FileElement fe) {
            PictureWindow pw = PictureWindow.GetWindow(fe.Album, fe, true);
            pw.AlbumIndex = 0;
            pw.Show();
            pw.BringToFront();
        }

        /// <summary>
        /// Details for the icon view selection: none selected shows the album, one shows that
        /// picture, more shows a count and total size. Three files of 100000, 200000 and 300000
        /// bytes show 585KB, since the sum is divided by 1024 with integer division.
        /// </summary>
        private void AlbumView_IconViewSelectedIndexChanged(Object sender, System.EventArgs args) {
            // Nothing is shown until some album has been previewed.
            if (PreviewAlbum == null)
                return;
            String details;
            // Only an IconView raises this event, so the cast on the sender holds.
            IconView iv = (IconView)sender;
            int[] sel = iv.SelectedIndices;
            if (sel.Length==0)
                details = PreviewAlbum.Details;
            else if (sel.Length==1) {
                details = PreviewAlbum.PictureProperties(sel[0]).Details;           
            } else {
                StringBuilder sb = new StringBuilder();
                sb.Append("<body>");
                sb.Append(Wrap("p", sel.Length + " Images", "font-size:12pt"));
                long bytes = 0;
                foreach(int index in sel) {
                    velvetia.protocol.FileElement file = PreviewAlbum.GetFileAtIndex(index);
                    // The total is kept in a long, so many large files cannot exceed the int
                    // range.
                    bytes+=file.FileSize;
                }
                sb.Append(Wrap("p", (bytes/1024)+"KB", "font-size:9pt"));
                sb.Append("</body>");
                details=sb.ToString();
            }
            detailsRichTextBox.Text="";
            XHTML.RenderXHTML(detailsRichTextBox, details);
        }

		/// <summary>
		/// Chooses what to render by the runtime type name, so a subclass of AlbumElement falls to
		/// the default case and shows only its type name.
		/// </summary>
		public void ShowDetailsFor(object obj) {
            // A null object clears only the details; the comments pane keeps its earlier content.
            if (obj == null) {
                detailsRichTextBox.Text = "";
            } else {
                String s = obj.GetType().Name;
                switch (s) { 
                    case "AlbumElement":
                        velvetia.protocol.AlbumElement ae = (velvetia.protocol.AlbumElement)obj;
                        
                        detailsRichTextBox.Text = "";
                        XHTML.RenderXHTML(detailsRichTextBox, ae.Details);

                        commentsRichTextBox.Text = "";
                        StringBuilder sb = new StringBuilder();
                        sb.Append("<body>");
                        // Comments are keyed by username, one per user. Users the manager knows
                        // are shown by first and last name; unknown ones, or all users when
                        // offline, by username. Names and comment bodies are XML-encoded before being put
                        // into the markup.
                        Hashtable comments = ae.Comments;
                        if (comments.Count>0) {
                            sb.Append("<span style='font-size:8pt'>");
                            foreach(object key in comments.Keys) {
                                CommentElement ce = (CommentElement)comments[key];
                                String user = (String)key;
                                PresenceStatus status = null; 
                                if (mUsersManager!=null)
                                    status = mUsersManager[user];
                                String userPrettyPrint = null;
                                if (status == null)
                                    userPrettyPrint = user;
                                else
                                    userPrettyPrint = status.FirstName+" "+status.LastName;
                                sb.Append("<p>&nbsp;&nbsp;<b>"+IO.XmlEncode(userPrettyPrint)+"</b>: "+IO.XmlEncode(ce.Body)+"</p>");
                            }
                            sb.Append("</span>");
                        }
                        sb.Append("</body>");
                        XHTML.RenderXHTML(commentsRichTextBox, sb.ToString());
                        break;

                    // A plain string is shown as-is, not rendered as markup.
                    case "String":
                        detailsRichTextBox.Text = (String)obj;
                        break;

                    // Any other type shows just its type name.
                    default:                        
                        detailsRichTextBox.Text = s;
                        break;
                }
            } 
		}
		
		/// <summary>
		/// Linear scan returning the first row whose text matches exactly, case included, or null.
		/// </summary>
		private ListViewItem ListViewItemWithText(ListView lv, string text) {
			foreach(ListViewItem item in lv.Items)
				if (text.Equals(item.Text))
					return item;
			return null;
		}

		/// <summary>
		/// Returns -1 when no row has the text.
		/// </summary>
		private int ListViewIndexOfText(ListView lv, string text) {
			ListViewItem lvi = ListViewItemWithText(lv, text);
			return (lvi==null ? -1 : lvi.Index);
		}

		/// <summary>
		/// Removes only the first matching row; a missing name is ignored.
		/// </summary>
		private void ListViewRemoveText(ListView lv, string text) {
			ListViewItem lvi = ListViewItemWithText(lv, text);
			if (lvi!=null)
				lv.Items.Remove(lvi);
		}
        
        /// <summary>
        /// Column width is the widest item or the panel width less 4 and a scroll bar, whichever is
        /// larger, so the column always fills the panel. A null item stops the scan and returns 0.
        /// </summary>
        private int MaxColumnWidth(ListView lv) {
            int maxItemWidth = 0;
            foreach(ListViewItem lvi in lv.Items) {
                if (lvi==null)
                    return 0;
                // The right edge of the item's own bounds is its width from the left of the list.
                Rectangle lviBounds = lvi.GetBounds(ItemBoundsPortion.ItemOnly);
                int w = lviBounds.Right;
                if (w > maxItemWidth)
                    maxItemWidth = w;
            }
            // The parent is the collapsible panel holding the list.
            int containerWidth = lv.Parent.Width - 4 - SystemInformation.VerticalScrollBarWidth;
            return Math.Max(maxItemWidth, containerWidth);
        }

        /// <summary>
        /// Called after any change to either user list. It resizes both columns, writes the counts
        /// into the panel titles (for example "3 Online Users"), and refreshes underlining and
        /// details through UpdateSelectedAlbumListItem.
        /// </summary>
        private void UserListsChanged() {
            offlineUsersColumn.Width = MaxColumnWidth(offlineUsersListView);
            onlineUsersColumn.Width = MaxColumnWidth(onlineUsersListView);
			
            onlineUsersPanel.TitleText = onlineUsersListView.Items.Count+" Online Users";
            offlineUsersPanel.TitleText = offlineUsersListView.Items.Count+" Offline Users";

            UpdateSelectedAlbumListItem();
        }
	
		/// <summary>
		/// A user is added to the online list and then removed from the offline one, so a name is
		/// in only one list after the update.
		/// </summary>
		private void UsersManager_UserLoggedIn(object sender, PresenceStatus status) {
			// New online rows get the active icon; UsersManager_UserChangedStatus may switch it to
			// idle later.
			onlineUsersListView.Items.Add(status.Username, 
				(int)UserIconStates.active);
            onlineUsersListView.Sort();
            
			// Removed by text, so only the first offline row with this name goes.
			ListViewRemoveText(offlineUsersListView, status.Username);
            
            UserListsChanged();
        }

		/// <summary>
		/// Mirror of UsersManager_UserLoggedIn: the name is added to the offline list with the
		/// offline icon and removed from the online list.
		/// </summary>
		private void UsersManager_UserLoggedOut(object sender, string username) {
			offlineUsersListView.Items.Add(username, 
                (int)UserIconStates.offline);
            offlineUsersListView.Sort();
            
			ListViewRemoveText(onlineUsersListView, username);
            
            UserListsChanged();
		}

        /// <summary>
        /// Only users already on the online list are updated; a status change for anyone else is
        /// logged and ignored.
        /// </summary>
        private void UsersManager_UserChangedStatus(object sender, PresenceStatus status) {
            ListViewItem lvi = ListViewItemWithText(onlineUsersListView, status.Username);
            if (lvi==null) {
                Log.Message(status.Username+" status changed", "not on online list!", LogType.debug);
                return;
            }
            // Idle users get the idle icon and grey text; anyone else gets the active icon and
            // black text.
            if (status.IsIdle) {
                lvi.ImageIndex = (int)UserIconStates.idle;
                lvi.ForeColor=Color.SlateGray;
            } else {
                lvi.ImageIndex = (int)UserIconStates.active;
                lvi.ForeColor=Color.Black;
            }
        }

		/// <summary>
		/// Runs after the server confirms roster removal; the username comes back as the callback
		/// data.
		/// </summary>
		private void RosterRemoveCallback(object sender, IQ i, object data) {
            string username = (string)data;
            // The user is removed from both lists because the name may be in either.
            ListViewRemoveText(onlineUsersListView, username);
            ListViewRemoveText(offlineUsersListView, username);
            UserListsChanged();
        }

		/// <summary>
		/// Messages without a sender user part, such as from the server, are ignored; any other
		/// message opens or reuses that user's chat window.
		/// </summary>
		private void jabberClient_OnMessage(object sender, jabber.protocol.client.Message msg) {
            if (msg.From.User == null)
                return;
            
            // GetWindow is keyed by the sender's username, so later messages from the same user
            // reach the same window.
            ChatWindow cw = ChatWindow.GetWindow(mJabberClient, msg.From.User);
            cw.Show();
            cw.AppendMessage(msg.From.User, msg.Body);
		}

		/// <summary>
		/// Presence status string: local address, external address, HTTP port, stream id, login
		/// time and reachability, joined with "/". An example shape is
		/// local/external/port/stream/time/open. The setter does nothing.
		/// </summary>
		public string Visability {
            get {
                // All parts are read on each call, so mHttpServer must be non-null. Before
                // TimeCallback mLoginTime is null, and String.Join writes null as empty, giving
                // local/external/port/stream//open. The sleeping state takes priority over open or
                // firewalled.
                string[] parts = new string[] {
                    IO.LocalAddress, 
                    mExternalIpAddr,
                    mHttpServer.Port.ToString(),
                    mJabberClient.StreamID,
                    mLoginTime,
                    (mIsSleeping)?"asleep":((mAmOpen)?"open":"firewalled")
                };
                return String.Join("/", parts);
            }
            set { 
            }
        }
		/// <summary>
		/// Offline names come first, then online, in each list's current sort order.
		/// </summary>
		public string[] Roster {
			get {
                int count = offlineUsersListView.Items.Count +
                           onlineUsersListView.Items.Count;
                
                // Sized for both lists at once; c runs on through the online list after the
                // offline one.
                string[] items = new string[count];
                int c = 0;
				
				for (int i=0; i<offlineUsersListView.Items.Count; i++)
                    items[c++] = offlineUsersListView.Items[i].Text;
				
                for (int i=0; i<onlineUsersListView.Items.Count; i++)
                    items[c++] = onlineUsersListView.Items[i].Text;
                
                return items;
            }
		}
		/// <summary>
		/// Read from the PlayAlertSounds setting at construction; AlbumsManager_AlbumAdded plays
		/// the alert on a new invitation only when this is true.
		/// </summary>
		public bool UseAlertSound { 
            get { return mUseAlertSound;  }
            set { mUseAlertSound = value; }
        }

        /// <summary>
        /// Made once, in UpdateSelectedAlbumListItem, from the online list's font; the second is
        /// the underlined form.
        /// </summary>
        private Font nodePlainFont = null;
        private Font nodeBoldFont = null;

		/// <summary>
		/// True while the server connection is up; set by the constructor, Disconnected and
		/// Reconnected, and checked before the new album dialog opens.
		/// </summary>
		private bool mIsConnected = false;

        /// <summary>
        /// Only http, https, ftp and mailto links are opened; other schemes and relative text are
        /// ignored.
        /// </summary>
        private void comments_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e) {
            Uri link;
            // TryCreate with Absolute rejects relative text, so only complete links with an
            // allowed scheme reach Process.Start.
            if (Uri.TryCreate(e.LinkText, UriKind.Absolute, out link) &&
                (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps ||
                 link.Scheme == Uri.UriSchemeFtp || link.Scheme == Uri.UriSchemeMailto))
                Process.Start(link.AbsoluteUri);                
        }

        private void onlineUsersMenu_Popup(object sender, System.EventArgs e) {
            Debug.WriteLine("onlineUsersMenu_Popup: "+sender);
        }

        private void offlineUsersMenu_Popup(object sender, System.EventArgs e) {
            Debug.WriteLine("offlineUsersMenu_Popup: "+sender);
        }

		/// <summary>
		/// Set by usersListView_Click; the user menu handlers act on this list's selection. It
		/// starts as the online list, set in the constructor.
		/// </summary>
		private ListView lastListViewClicked = null;

		/// <summary>
		/// Album shown in the view and side panels; set only by albumList_SelectedIndexChanged and
		/// cleared by Disconnected.
		/// </summary>
		private AlbumElement mPreviewAlbum = null;

		/// <summary>
		/// Hidden shortcuts: Ctrl+? opens the XML debug window, Ctrl+| the profile editor, and
		/// Ctrl+` toggles the AllowFiles setting with a beep showing the new state. The key still
		/// goes on to the base handler.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData) {
			switch(keyData) {
			    case Keys.Control|Keys.OemQuestion:
                    debugXMLMenuItem_Click(this, null);
                    break;
                
				case Keys.Control|Keys.OemPipe:
                    editVCardMenuItem_Click(this, null);
                    break;
				
                case Keys.Control|Keys.Oemtilde:
                    // The setting is read, negated and written back, so each press flips it.
                    IO.SetReg("AllowFiles", !IO.GetRegBool("AllowFiles"));
                    // Read again after writing: Information means files are now allowed, Warning
                    // means they are not.
                    IO.MessageBeep(IO.GetRegBool("AllowFiles")?IO.BeepType.Information:IO.BeepType.Warning);
				    break;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Acts only on a single selection in the online list; if the offline list was clicked
		/// last, nothing happens.
		/// </summary>
		private void chatUserMenuItem_Click(object sender, System.EventArgs e)
		{
			if (lastListViewClicked == onlineUsersListView && onlineUsersListView.SelectedItems.Count==1) {
				ListViewItem lvi = onlineUsersListView.SelectedItems[0];
                ChatWindow cw = ChatWindow.GetWindow(mJabberClient, lvi.Text);
				cw.Show();
				cw.BringToFront();
				cw.Activate();
			}
		}

		/// <summary>
		/// Toggles the check on whichever menu was clicked and stores it per user; the check shown
		/// next time comes from the stored value in userMenu_Popup.
		/// </summary>
		private void acceptInvitationUserMenuItem_Click(object sender, System.EventArgs e) {
			if (lastListViewClicked.SelectedItems.Count==1) {
                MenuItem mi = (MenuItem)sender;
				ListViewItem lvi = lastListViewClicked.SelectedItems[0];
                // The sender is either the User menu item or its clone in the context menu, so the
                // check flips on the menu actually clicked.
                mi.Checked = !mi.Checked;
                mAlbumsManager.SetAlwaysAcceptForUser(lvi.Text, mi.Checked);
			}
		}
		
        /// <summary>
        /// A user can be removed from the roster only when no album is shared with them; otherwise
        /// nothing happens.
        /// </summary>
        private void deleteUserMenuItem_Click(object sender, System.EventArgs e) {
            if (lastListViewClicked.SelectedItems.Count==1) {
				ListViewItem lvi = lastListViewClicked.SelectedItems[0];
                string username = lvi.Text;
                PresenceStatus status = mUsersManager[username];
                ArrayList sharedAlbums = mAlbumsManager.AlbumsForUser(username);
                // A null result from AlbumsForUser counts as no shared albums.
                int numShared = (sharedAlbums == null) ? 0 : sharedAlbums.Count;
                if (numShared == 0) {
                    // Removal is a roster set holding one item with remove subscription, addressed
                    // as username@server; the username is passed as callback data so
                    // RosterRemoveCallback knows which rows to drop.
                    IQ iq = new RosterIQ(mJabberClient.Document);
                    iq.Type = IQType.set;
                    Roster r = (Roster)iq.Query;
                    Item item = r.AddItem();
                    item.Subscription = Subscription.remove;
                    item.JID = username+"@"+mJabberClient.Server;
                    mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.RosterRemoveCallback), username);
                }
            }
        }

        /// <summary>
        /// Null when the users manager has no entry, or throws offline, where no users manager
        /// exists.
        /// </summary>
        public PresenceStatus PresenceStatusFor(string user) {
            return mUsersManager[user];
        }

        /// <summary>
        /// Items are addressed by position: chat, always accept, delete, send reminder. Chat needs
        /// a single online selection; delete needs no shared albums; a reminder needs an offline
        /// user who is a member of the album being previewed.
        /// </summary>
        private void userMenu_Popup(object sender, System.EventArgs e) {
            // With no selection, every item is disabled and the accept check is cleared in one
            // chained assignment.
            if (lastListViewClicked.SelectedItems.Count==0) {
                Menu menu = (Menu)sender;
                menu.MenuItems[0].Enabled = 
                    menu.MenuItems[1].Checked =
                    menu.MenuItems[1].Enabled =
                    menu.MenuItems[2].Enabled =
                    menu.MenuItems[3].Enabled = 
                    false;
            } else {
                ListViewItem lvi = lastListViewClicked.SelectedItems[0];
                string username = lvi.Text;
                ArrayList sharedAlbums = mAlbumsManager.AlbumsForUser(username);
                int numShared = (sharedAlbums == null) ? 0 : sharedAlbums.Count;

                bool allowChat = (lastListViewClicked == onlineUsersListView) &&
                        (onlineUsersListView.SelectedItems.Count==1);
                bool alwaysAccept = mAlbumsManager.AlwaysAcceptForUser(username);
                bool allowDelete = (numShared == 0);
                // PreviewAlbum is read only when the offline list was clicked last, because &&
                // stops at the first false.
                bool allowSendEmail = (lastListViewClicked == offlineUsersListView) &&
                    PreviewAlbum.isMember(offlineUsersListView.SelectedItems[0].Text);

                // The same handler serves the User menu and the shared context menu; the menu that
                // raised Popup is the one updated.
                if (sender.Equals(onlineUsersListView.ContextMenu) ||
                    sender.Equals(offlineUsersListView.ContextMenu)) {
                    ContextMenu userSelectionContext = (ContextMenu)sender;
                    userSelectionContext.MenuItems[0].Enabled = allowChat;
                    userSelectionContext.MenuItems[1].Checked = alwaysAccept;
                    userSelectionContext.MenuItems[1].Enabled = true;
                    userSelectionContext.MenuItems[2].Enabled = allowDelete;
                    userSelectionContext.MenuItems[3].Enabled = allowSendEmail;
                } else {
                    userMenu.MenuItems[0].Enabled = allowChat;
                    userMenu.MenuItems[1].Checked = alwaysAccept;
                    userMenu.MenuItems[1].Enabled = true;
                    userMenu.MenuItems[2].Enabled = allowDelete;
                    userMenu.MenuItems[3].Enabled = allowSendEmail;
                }
            }
        }

        /// <summary>
        /// Nothing changes unless exactly one album is selected. Context menu items are by
        /// position: wizard, new album, invite, tell a friend, leave, add picture.
        /// </summary>
        private void albumMenu_Popup(object sender, System.EventArgs e) {
            if (albumList.SelectedItems.Count != 1)
                return;
            ListViewItem li = albumList.SelectedItems[0];
            // Every album row's Tag holds its AlbumElement, set in AlbumsManager_AlbumAdded.
            velvetia.protocol.AlbumElement ae = (velvetia.protocol.AlbumElement)li.Tag;
            bool loggedIn = mJabberClient.IsAuthenticated;
            bool isOwner = ae.isOwner(mJabberClient.User);
            bool isMember = ae.isMember(mJabberClient.User);
            bool isInvited = ae.isInvitee(mJabberClient.User);
            bool viewOnly = ae.ViewOnly;

            // Only items 1 to 5 of the context menu are changed; the wizard and the comment, print
            // and screen saver items keep whatever state they had, and the leave label is not
            // changed here.
            if (sender.Equals(albumList.ContextMenu)) {
                albumList.ContextMenu.MenuItems[1].Enabled = loggedIn;
                albumList.ContextMenu.MenuItems[2].Enabled = isOwner;
                albumList.ContextMenu.MenuItems[3].Enabled = isOwner;
                albumList.ContextMenu.MenuItems[4].Enabled = isMember || isInvited || isOwner;
                albumList.ContextMenu.MenuItems[5].Enabled = (!viewOnly && isMember) || isOwner;
            } else {
                newAlbumMenuItem.Enabled = loggedIn;
                inviteUserMenuItem.Enabled = isOwner;
                tellAFriendMenuItem.Enabled = isOwner;
                // The owner's leave command deletes the album, so the label changes to say so.
                if (isOwner)
                    leaveAlbumMenuItem.Text = "Delete Album";
                else
                    leaveAlbumMenuItem.Text = "Leave Album";
                leaveAlbumMenuItem.Enabled = isMember || isInvited || isOwner; 
                // Paste follows add rights here; editMenu_Popup sets it again by focused control
                // when the Edit menu opens.
                addPictureMenuItem.Enabled = pasteMenuItem.Enabled = YouCanAddFilesTo(ae);
            }
        }

		/// <summary>
		/// Offline the click does nothing; the dialog gets the client and album manager to create
		/// the album.
		/// </summary>
		private void newAlbumMenuItem_Click(object sender, System.EventArgs e)
		{
			if (mIsConnected) {
                NewAlbum na = new NewAlbum(mJabberClient, mAlbumsManager);
                na.ShowDialog();
            }
		}
        
		private void addPictureMenuItem_Click(object sender, System.EventArgs e)
		{
            // Starts in My Pictures under the user's personal folder; the dialog allows several
            // files, and they go to the album currently shown in the view.
            addPictureDialog.InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"My Pictures");
            addPictureDialog.Filter = "jpg files (*.jpg)|*.jpg|All files (*.*)|*.*";
            if (addPictureDialog.ShowDialog() == DialogResult.OK) 
                mAlbumsManager.AddFilesToAlbum(addPictureDialog.FileNames, albumView.Album);
		}
		
		/// <summary>
		/// The signed-in user's name, the user part of the Jabber identity.
		/// </summary>
		private string MyUsername {
			get { return mJabberClient.User; }
		}
		

        private void debugXMLMenuItem_Click(object sender, System.EventArgs e) {
            DebugXML.Instance().Show();
            DebugXML.Instance().BringToFront();
        }

        /// <summary>
        /// Fills the editor from the signed-in user's own status entry. On OK a vCard set is sent
        /// with one preferred internet email, the full name "First Last", and the given and family
        /// name parts.
        /// </summary>
        private void editVCardMenuItem_Click(object sender, System.EventArgs e) {
            VCardEditor vce = new VCardEditor();
            PresenceStatus me = mUsersManager[MyUsername];
            vce.FirstName = me.FirstName;
            vce.LastName = me.LastName;
            vce.EMailAddress = me.EmailAddress;
            if (vce.ShowDialog() == DialogResult.OK) {
                Debug.WriteLine(String.Format("Change vcard data to {0} {1}, {2}", vce.FirstName, vce.LastName, vce.EMailAddress));
                VCardIQ viq = new VCardIQ(mJabberClient.Document);
                VCard vc = viq.VCard;
                viq.To = MyUsername+"@"+mJabberClient.Server;
                VCard.VEmail email = new VCard.VEmail(mJabberClient.Document);
                email.UserId = vce.EMailAddress;
                email.Type = EmailType.InetPref;
                vc.SetEmail(email);
                vc.FullName = vce.FirstName+" "+vce.LastName;
                vc.ComplexName = new VCard.VName(mJabberClient.Document);
                vc.ComplexName.Given = vce.FirstName;
                vc.ComplexName.Family = vce.LastName;
                viq.Type = IQType.set;
                // The reply is only logged by SetVCardCallback.
                mJabberClient.Tracker.BeginIQ(viq, new IqCB(this.SetVCardCallback), null );
            }
        }

        private void SetVCardCallback(object sender, IQ i, object data) {
            Debug.WriteLine("set vcard");
        }
        
		private void progressMenuItem_Click(object sender, System.EventArgs e) {
            Log.ShowProgress();
		}

		/// <summary>
		/// Rows are matched by reference to the album object. Selecting a row fires
		/// SelectedIndexChanged, which makes it the preview album.
		/// </summary>
		public void SelectAlbum(velvetia.protocol.AlbumElement g) {
			albumList.Focus();
			foreach(ListViewItem li in albumList.Items)
				if (li.Tag == g) {
					li.Selected = true;
					li.EnsureVisible();
				}
		}

        /// <summary>
        /// Refreshes everything that depends on the previewed album: details, view mode
        /// (invitations get their own view), toolbar buttons, and underlining of users who belong
        /// to the album.
        /// </summary>
        private void UpdateSelectedAlbumListItem() {
            if (PreviewAlbum != null) {
                ShowDetailsFor(PreviewAlbum);
                // An invited user sees the invitation view; otherwise the view uses the mode the
                // user last chose.
                albumView.DisplayMode = PreviewAlbum.isInvitee(MyUsername) ? AlbumView.DisplayModes.invitation : mMainDisplayMode;
                albumView.Album = PreviewAlbum;
                toolBar.Buttons[(int)Tool.addpicture].Enabled = YouCanAddFilesTo(PreviewAlbum);
                // Comments are not allowed on albums owned by the VelveTia account, such as
                // Welcome.
                toolBar.Buttons[(int)Tool.comment].Enabled = 
                    addCommentAlbumMenuItem.Enabled = 
                    !PreviewAlbum.Owner.Equals("VelveTia")
                    & YouCanAddFilesTo(PreviewAlbum);
                toolBar.Buttons[(int)Tool.invite].Enabled = PreviewAlbum.isOwner(MyUsername);
                toolBar.Buttons[(int)Tool.tellafriend].Enabled = PreviewAlbum.isOwner(MyUsername);

                // Fonts are made once and reused; the "bold" font is underlined.
                if (nodePlainFont == null) {
                    nodePlainFont = onlineUsersListView.Font;
                    nodeBoldFont = new Font(nodePlainFont, FontStyle.Underline);
                }
                // Members and the owner of the previewed album are underlined in both lists; all
                // other users get the plain font.
                foreach(ListViewItem online in onlineUsersListView.Items) {
                    string username = online.Text;
                    online.Font = (PreviewAlbum.isMember(username) || PreviewAlbum.isOwner(username)) 
                        ? nodeBoldFont
                        : nodePlainFont;
                }
                foreach(ListViewItem offline in offlineUsersListView.Items) {
                    string username = offline.Text;
                    offline.Font = (PreviewAlbum.isMember(username) || PreviewAlbum.isOwner(username)) 
                        ? nodeBoldFont
                        : nodePlainFont;
                }
                
                albumView.ScollToStartPosition();
            }
        }

		private AlbumElement PreviewAlbum {
            get { return mPreviewAlbum; }
        }

		/// <summary>
		/// An empty selection keeps the last previewed album rather than clearing it.
		/// </summary>
		private void albumList_SelectedIndexChanged(object sender, System.EventArgs e) {
			int numSelected = albumList.SelectedItems.Count;
			if (numSelected>0) {
				ListViewItem li = albumList.SelectedItems[0];
                velvetia.protocol.AlbumElement ae = (AlbumElement)li.Tag;
                // A row with a null Tag leaves the previous preview album in place.
                if (ae!=null)
                    mPreviewAlbum = ae;
            }
            // Runs even when nothing is selected, redrawing the last previewed album.
            UpdateSelectedAlbumListItem();
		}


		/// <summary>
		/// Only file drops are accepted here; DragOver then narrows this to rows that can take
		/// files.
		/// </summary>
		private void albumList_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
				e.Effect = DragDropEffects.Copy;
	    }

        /// <summary>
        /// Owners can always add; members only when the album is not view-only. Invitees cannot.
        /// </summary>
        public bool YouCanAddFilesTo(velvetia.protocol.AlbumElement album) {
           return (album.isMember(MyUsername) && !album.ViewOnly) || (album.isOwner(MyUsername));
        }

		/// <summary>
		/// Copy is offered only over a row whose album accepts new files.
		/// </summary>
		private void albumList_DragOver(object sender, System.Windows.Forms.DragEventArgs e) {
			// Drag coordinates are in screen space, so they are converted before the hit test.
			Point p = albumList.PointToClient(new Point(e.X, e.Y));
			ListViewItem lvi = albumList.GetItemAt(p.X, p.Y);
			if (lvi != null) {
				velvetia.protocol.AlbumElement ae = (velvetia.protocol.AlbumElement)lvi.Tag;
				if (YouCanAddFilesTo(ae)) {
					e.Effect = DragDropEffects.Copy;
					return;
				}
			}
			e.Effect = DragDropEffects.None;
		}

		/// <summary>
		/// Files go to the row under the drop point, which need not be the previewed album; add
		/// rights are checked again for that row.
		/// </summary>
		private void albumList_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
			Point p = albumList.PointToClient(new Point(e.X, e.Y));
			velvetia.protocol.AlbumElement album = (velvetia.protocol.AlbumElement)albumList.GetItemAt(p.X, p.Y).Tag;
			if (YouCanAddFilesTo(album)) {
				// The file-drop data is an array of full paths.
				string[] fileNames = (string[])e.Data.GetData("FileDrop", false);
                mAlbumsManager.AddFilesToAlbum(fileNames, album);
			}
		}

		private void zoomTrackBar_Scroll(object sender, System.EventArgs e)
		{
			TrackBar tb = (TrackBar)sender;
            albumView.IconSize = tb.Value;
		}

        /// <summary>
        /// The chosen mode is remembered so switching albums keeps it; zoom applies only to icon
        /// view.
        /// </summary>
        private void SelectIconsOrFilmstrip(bool selectIconView) {
            // The chosen mode is stored in mMainDisplayMode and applied to the view in one
            // statement.
            albumView.DisplayMode = (mMainDisplayMode = selectIconView?AlbumView.DisplayModes.icons:AlbumView.DisplayModes.filmstrip);
            viewIconsMenuItem.Checked = selectIconView;
            viewFilmStripMenuItem.Checked = !selectIconView;
            ShowZoom = selectIconView;
        }
		
        /// <summary>
        /// Both view menu items share this handler; the item text "Icons" means icon view and any
        /// other text means film strip, so that Text in InitializeComponent must not change.
        /// </summary>
        private void viewIconsMenuItem_Click(object sender, System.EventArgs e)
		{
			MenuItem mi = (MenuItem)sender;
			SelectIconsOrFilmstrip(mi.Text.Equals("Icons"));
		}

		private void viewIconButton_Click(object sender, System.EventArgs e)
		{
			SelectIconsOrFilmstrip(true);
		}

		private void viewFilmstripButton_Click(object sender, System.EventArgs e)
		{
			SelectIconsOrFilmstrip(false);
		}

        /// <summary>
        /// Reading reports whether the view is not showing an invitation. Setting enables only the
        /// button for the mode not currently shown.
        /// </summary>
        public bool DisplayModeChangeEnabled { 
            get { 
                return albumView.DisplayMode != AlbumView.DisplayModes.invitation; 
            }
            set {
                ToolBarButton iconViewBtn = toolBar.Buttons[(int)Tool.iconview];
                ToolBarButton filmstripViewBtn = toolBar.Buttons[(int)Tool.filmstripview];
                // With value true and icon view shown, only the film strip button is enabled; with
                // value false both are disabled.
                bool iconViewSelected = (albumView.DisplayMode == AlbumView.DisplayModes.icons);
                iconViewBtn.Enabled = (value && !iconViewSelected);
                filmstripViewBtn.Enabled = (value && iconViewSelected);
            }
        }

        /// <summary>
        /// Write-only; shows the zoom control for icon view and hides it otherwise.
        /// </summary>
        public bool ShowZoom { 
            set {
                if (value) ipTrackBar.Show();
                else       ipTrackBar.Hide();
            }
        }

        /// <summary>
        /// Closing only hides the window unless ReallyClose set the flag, so the process stays
        /// alive in the background. Geometry is saved either way so MainWindow_Load can restore it
        /// next time.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (!mReallyClosing) {
                // Cancelling keeps the form and its connections alive; only ReallyClose lets the
                // close go through.
                e.Cancel = true;
                Hide();
            }
            
            IO.SetReg("WindowX", ""+Location.X);
            IO.SetReg("WindowY", ""+Location.Y);
            IO.SetReg("WindowWidth", ""+Width);
            IO.SetReg("WindowHeight", ""+Height);
            // Splitter positions are stored as the splitter controls' Location, which
            // MainWindow_Load reads back as SplitPosition; the two match only because both
            // splitters are docked at the edge of their neighbour.
            IO.SetReg("HSplitter", ""+h_splitter.Location.Y);
            IO.SetReg("VSplitter", ""+v_splitter.Location.X);
        }

        /// <summary>
        /// The flag is set before Close, so MainWindow_Closing lets this close go through.
        /// </summary>
        public void ReallyClose() {
            mReallyClosing = true;
            Close();
        }

        /// <summary>
        /// Marking the event handled stops further help processing for it.
        /// </summary>
        private void MainWindow_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
            Debug.WriteLine("HelpRequested "+hlpevent);
            StartupForm.ShowHelp();
            hlpevent.Handled = true;
        }

        /// <summary>
        /// Printing is done by the album view.
        /// </summary>
        private void print_Click(object sender, System.EventArgs e) {
            albumView.print_Click(sender, e);
        }

        private void printPreview_Click(object sender, System.EventArgs e) {
            albumView.printPreviewMenuItem_Click(sender, e);
        }

        private void pageSetup_Click(object sender, System.EventArgs e) {
            albumView.printPageSetupMenuItem_Click(sender, e);
        }

		/// <summary>
		/// Opens the preferences form without blocking this window.
		/// </summary>
		private void preferencesMenuItem_Click(object sender, System.EventArgs e)
		{
			Preferences p = new Preferences();
			p.Show();
		}

        /// <summary>
        /// Aborted transfers are ignored. An incoming Comment.xml updates the album and its comment
        /// display; other XML files are ignored, and incoming pictures refresh thumbnails and may
        /// pop up a notice.
        /// </summary>
        private void Http_FileComplete(object httpClient, ProgressArgs args) {
            if (args.isAborted) // don't talk about cancelled things
                return;
			
            if (args.inbound && args.path.EndsWith("Comment.xml")) {
                // Returns null for paths the album manager does not know, and those are ignored.
                velvetia.protocol.FileElement f = mAlbumsManager.FileElementAtPath(args.path);
                if (f != null) {
                    AlbumElement ae = f.Album;
                    // A comment file belongs to one user, so the comment is looked up by the
                    // file's owner.
                    CommentElement c = ae.GetComment(f.Owner);
                    // Size, last-modified time and the album's saved file list are updated before
                    // the list is sorted, so the row moves to its new place.
                    f.UpdateActualSize();
                    ae.UpdateLastMod();
                    ae.SaveFiles();
                    albumList.Sort();
                    albumList.Invalidate();
                    // Shows "?" when the album holds no comment for that owner.
                    String cString = (c==null) ? "?" : c.Body;
                    // The DontPopupNewPictures setting silences both comment and picture notices.
                    if (!IO.GetRegBool("DontPopupNewPictures"))
                        Log.Message(f.Owner+" commented on "+ae.AlbumName, cString, LogType.all);
                    if (ae == PreviewAlbum) {
                        ShowDetailsFor(PreviewAlbum);
                    }
                }
            } else {
				// Other XML files, such as an album's Files.xml, need no display update.
				if (args.path.EndsWith(".xml"))
                    return;

                if (args.inbound) {
                    Log.Message("received "+args.name, "from "+args.username, LogType.debug);
                    velvetia.protocol.FileElement f = mAlbumsManager.FileElementAtPath(args.path);
                    if (f != null) {
                        AlbumElement ae = f.Album;
                        f.UpdateActualSize();
                        ae.UpdateLastMod();
                        ae.SaveFiles();
                        // Redraws the thumbnail and list row for the new picture, and reloads any
                        // open picture window for it.
                        UpdateImage(args.path);
						if (!IO.GetRegBool("DontPopupNewPictures"))
                            NotifyPictureForm.Instance().SetFile(f);
                    }
                } else {
                    // Outgoing transfers are only logged.
                    Log.Message("sent "+args.name, "to "+args.username, LogType.debug);
                }
            }
		}

        /// <summary>
        /// Drops the cached thumbnail so the new file is redrawn, refreshes the album row, and
        /// reloads any open picture window for the file.
        /// </summary>
        private velvetia.protocol.FileElement UpdateImage(string path) {
            velvetia.protocol.FileElement f = mAlbumsManager.FileElementAtPath(path);
            if (f==null)
                return null;
            AlbumElement ae = f.Album;
            // Without dropping the cached thumbnail the old picture would still be drawn.
            f.UncacheThumbnail();
            if (ae == PreviewAlbum) {
                albumView.UpdateEmptyBackgrounds();
                albumView.Refresh();
            }
            ae.UpdateLastMod();
            UpdateAlbumListFor(ae);
            // Passing false looks only for an existing window, so null means none is open.
            PictureWindow pw = PictureWindow.GetWindow(ae, f, false);
            if (pw!=null)
                pw.revertMenuItem_Click(this, new System.EventArgs());
            return f;
        }

        /// <summary>
        /// Row sub-items follow the column order status, name, owner, members, pictures, last
        /// modified; the preview strip replaces the image at the row's own index.
        /// </summary>
        private void UpdateAlbumListFor(velvetia.protocol.AlbumElement album) {
            foreach(ListViewItem li in albumList.Items) {
                // Rows are matched through their Tag; only the first match is updated.
                if (li.Tag.Equals(album)) {
                    album.UpdatePreviewStrip();
                    // The strip replaces the image at the row's own index, so rows keep their
                    // indices.
                    albumList.SmallImageList.Images[li.ImageIndex] = album.PreviewStrip;
                    li.SubItems[0].Text = "";
                    li.SubItems[1].Text = album.AlbumName;
                    li.SubItems[2].Text = album.Owner;
                    li.SubItems[3].Text = album.MemberCount.ToString();
                    li.SubItems[4].Text = album.FileCount.ToString();
                    li.SubItems[5].Text = album.LastMod.ToString();
                    break;
                }
            }
            // Sorted again because the last-modified time may have changed.
            albumList.Sort();
            albumList.Invalidate();
        }

        /// <summary>
        /// Shared by remote and local file changes: updates last-modified, the list row and the
        /// status bar, and the details for the previewed album. The album view has its own
        /// subscription to the same events.
        /// </summary>
        private void AlbumsManager_FilesChanged(velvetia.protocol.AlbumElement album, ArrayList files) {
            album.UpdateLastMod();
			UpdateAlbumListFor(album);
            UpdateStatusBar();
            if (album == PreviewAlbum) {
                ShowDetailsFor(album);
            }
        }

        /// <summary>
        /// A remote delete is passed to the album manager as a one-file change so its usual file
        /// handling runs.
        /// </summary>
        private void SyncController_RemoteFileDeleted(AlbumElement album, FileElement file) {
            ArrayList remoteFiles = new ArrayList(1);
            remoteFiles.Add(file);
            mAlbumsManager.ChangeRemoteFiles(album, remoteFiles);
            // The caption names the file when there is one, otherwise the file name.
            Log.Message((file.Caption==null?file.Filename:file.Caption)+" deleted", "by "+file.Owner, LogType.all);
            if (PreviewAlbum==album) {
                albumView.UpdateEmptyBackgrounds();
                albumView.Refresh();
            }
        }

        /// <summary>
        /// Only the previewed album's view is redrawn; other albums show the new caption when next
        /// viewed.
        /// </summary>
        private void SyncController_RemoteCaptionChanged(AlbumElement album, FileElement file) {
            if (PreviewAlbum == album) {
                albumView.UpdateCaption(file);
                albumView.Refresh();
            }
        }

        /// <summary>
        /// The status text is whatever the album manager's ToString returns.
        /// </summary>
        private void UpdateStatusBar() {
			statusBar.Text = mAlbumsManager.ToString();
        }
        
		/// <summary>
		/// Each album gets a new image at the end of the image list, and its row keeps that index.
		/// Sorting, invitation alerts and status updates happen only once presence is set, so
		/// albums loaded during the handshake do not each trigger them.
		/// </summary>
		private void AlbumsManager_AlbumAdded(object sender, velvetia.protocol.AlbumElement album) {
			albumList.SmallImageList.Images.Add(album.PreviewStrip);
			// The row's image index is the position just added; the third album added gets index
			// 2.
			ListViewItem li = new ListViewItem("", albumList.SmallImageList.Images.Count-1);
            li.SubItems.Add(album.AlbumName);
            li.SubItems.Add(album.Owner);
            li.SubItems.Add(album.MemberCount.ToString());
            li.SubItems.Add(album.FileCount.ToString());
            li.SubItems.Add(album.LastMod.ToString());
			li.Tag = album;
			albumList.Items.Add(li);
			
			if (mMyPresence!=null) {
				albumList.Sort();
				// An alert fires only for albums where the signed-in user is still an invitee.
				if (album.isInvitee(mJabberClient.User)) {
					Log.Message("New Invitation", 
						String.Format("To {0}, From {1}", album.AlbumName, album.Owner), 
                        LogType.all);
					if (UseAlertSound)
						IO.PlayRegSound("AlertSound", "button.wav");
				}
				UpdateStatusBar();
			}
		}

		/// <summary>
		/// Re-reads the album from the manager by key, so the row and preview check use the
		/// manager's own object.
		/// </summary>
		private void AlbumsManager_MemberJoinedAlbum(object sender, string username, velvetia.protocol.AlbumElement album) {
			Log.Message(username+" joined "+album.Key, "", LogType.all);
			
            velvetia.protocol.AlbumElement gg = mAlbumsManager[album.Key];
			UpdateAlbumListFor(gg);
			
            // A full refresh also updates underlining in the user lists.
            if (gg == PreviewAlbum)
                UpdateSelectedAlbumListItem();
            
            // The status bar changes only when the signed-in user is the one who joined.
            if (username.Equals(MyUsername)) 
                UpdateStatusBar();
		}

		/// <summary>
		/// If the user who left is this user or the album's owner, the row is removed and the
		/// selection moves to the same position, or to the last row if that position is now past
		/// the end. With no row selected, none is selected after.
		/// </summary>
		private void AlbumsManager_MemberLeftAlbum(object sender, string username, velvetia.protocol.AlbumElement album) {
			Log.Message(username+" left "+album.Key, "", LogType.all);
			int newSel;
            if (username.Equals(MyUsername) || username.Equals(album.Owner)) {
                // With 5 rows and row 4 selected, removing one leaves 4 rows, so index 4 is past
                // the end and row 3 is selected instead.
                newSel = (albumList.SelectedIndices.Count > 0) ? albumList.SelectedIndices[0] : -1;
                foreach(ListViewItem li in albumList.Items)
                    if (li.Tag.Equals(album)) {
                        albumList.Items.Remove(li);
                        break;
                    }
                if (albumList.Items.Count > 0 && newSel >= 0)
                    if (newSel < albumList.Items.Count) {
                        albumList.Items[newSel].Selected=true;
                        albumList.Items[newSel].EnsureVisible();
                    } else {
                        albumList.Items[albumList.Items.Count-1].Selected=true;
                        albumList.Items[albumList.Items.Count-1].EnsureVisible();
                    }
                
                UpdateStatusBar();
            }
			// For other members leaving, only the row's counts and the details change.
			velvetia.protocol.AlbumElement gg = mAlbumsManager[album.Key];
			UpdateAlbumListFor(gg);
            if (gg == PreviewAlbum)
                ShowDetailsFor(gg);
		}

        /// <summary>
        /// Enter, Left and Right are also passed to the album view; no key is marked handled here,
        /// so the list still gets its normal handling.
        /// </summary>
        private void albumList_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			switch(e.KeyData) {
				case Keys.Enter:
				case Keys.Left:
				case Keys.Right:
					albumView.ProcessKey(e.KeyData);
					break;
				// Up is swallowed; the comment below gives the reason.
				case Keys.Up:
					// don't pass this, because oddly the images
					// don't update until you scroll in the list
					// across the boundary of what's visible
					break;
			}
        }

		/// <summary>
		/// Moves the selection one row down for Down and one row up for any other key, staying
		/// within the list.
		/// </summary>
		public void ProcessAlbumKey(Keys key) {
			// Needs a selected row; with row 0 selected and any key but Down, the index is -1 and
			// nothing changes.
			int index = albumList.SelectedIndices[0] + ((key.Equals(Keys.Down)) ? 1 : -1);
			if (index >=0 && index < albumList.Items.Count) {
				albumList.Items[index].Selected=true;
				albumList.Items[index].EnsureVisible();
			}
        }	
  
        private void aboutMenuItem_Click(object sender, System.EventArgs e) {
            AboutBox.Instance().Show();
        }

        private void velvetiaHelpMenuItem_Click(object sender, System.EventArgs e) {
            Debug.WriteLine("velvetiaHelpMenuItem_Click");
            StartupForm.ShowHelp();
        }

		/// <summary>
		/// The view resizes live while dragging; the value is only saved on mouse release.
		/// </summary>
		private void ipTrackBar_Scroll(object source, System.EventArgs e) {
            albumView.IconSize = ((IPTrackBar)source).Value;
		}

        /// <summary>
        /// Saving on release writes the setting once per drag rather than on every step.
        /// </summary>
        private void ipTrackBar_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            IO.SetReg("IconZoom", ipTrackBar.Value.ToString());
        }
        
        /// <summary>
        /// Fixed columns (status 129, members 60, pictures 60, last modified 130) add up to the 379
        /// subtracted here; only name and owner share what is left. The split keeps their current
        /// ratio, so with name 106, owner 60 and 200 pixels available, name gets 106/166*200 = 127
        /// and owner 73. Each is held to at least 60, so on a narrow list the row can overflow.
        /// </summary>
        private void albumList_Layout(object sender, System.Windows.Forms.LayoutEventArgs e) {
            int totalColStatic = 379;
            // A 4-pixel margin taken off the width, under the name it already has.
            int horizontalScrollbarWidth = 4;
            int totalWidth = albumList.Width - VerticalScrollbarWidth() - horizontalScrollbarWidth;
            int currentNameWidth = nameColumn.Width;
            int currentOwnerWidth = ownerColumn.Width;
            int available = totalWidth - totalColStatic;
            // The float division keeps the ratio; the cast truncates, and the owner column gets
            // the rest.
            int newNameWidth = (int)(currentNameWidth/(float)(currentNameWidth+currentOwnerWidth)*available);
                
            nameColumn.Width = Math.Max(newNameWidth, 60);
            ownerColumn.Width = Math.Max(available - nameColumn.Width, 60);
            statusColumn.Width = 129;
            membersColumn.Width = 60;
            picturesColumn.Width = 60;
            lastModColumn.Width = 130;
        }

        /// <summary>
        /// Guesses whether the list shows a vertical scroll bar: 33 pixels per row (32-pixel
        /// preview strips plus a grid line) and 22 for the header. With 2 albums that is 88 pixels,
        /// so a 90-pixel list gets no scroll bar width reserved.
        /// </summary>
        private int VerticalScrollbarWidth() {
            int count = albumList.Items.Count;
            if (count * 33 + 22 >= albumList.Height) {                
                return SystemInformation.VerticalScrollBarWidth;    
            }
            return 0;
        }

		/// <summary>
		/// The reminder names the album being previewed and goes to the selected user's stored
		/// email address. A user with no last name is named by username.
		/// </summary>
		private void sendEmailReminderMenuItem_Click(object sender, System.EventArgs e) {
			// The selected user's status entry supplies the email address and name.
			PresenceStatus to = mUsersManager[lastListViewClicked.SelectedItems[0].Text];
            PresenceStatus from = mUsersManager[MyUsername];

            string toFullName = (to.LastName == null) ? to.Username : to.FirstName+" "+to.LastName;
            string fromFullName = (from.LastName == null) ? from.Username : from.FirstName+" "+from.LastName;

            // The reminder text and the previewed album's name go into the mail request.
            SmtpIQ iq = SmtpIQ.EmailReminderIQ(mJabberClient, to.EmailAddress,
                fromFullName + " wants to remind you to run VelveTia", 
                PreviewAlbum.AlbumName);
            // The display name travels as callback data for the log message.
            mJabberClient.Tracker.BeginIQ(iq, 
                 new IqCB(this.EmailAFriendCallback), toFullName);
		}

        /// <summary>
        /// Logs the name passed as data; the reply itself is not checked.
        /// </summary>
        private void EmailAFriendCallback(object sender, IQ i, object data) {
            Log.Message("Reminder Email", "Sent to "+data, LogType.all);
        }

        /// <summary>
        /// Cut applies only when a text box has focus.
        /// </summary>
        private void cutMenuItem_Click(object sender, System.EventArgs e) {
            if (this.ActiveControl is TextBoxBase) {
                TextBoxBase tb = (TextBoxBase)this.ActiveControl;
                tb.Cut();
            }
        }

        /// <summary>
        /// Copies from a focused text box or the icon view; other controls are ignored.
        /// </summary>
        private void copyMenuItem_Click(object sender, System.EventArgs e) {
            if (this.ActiveControl is TextBoxBase) {
                TextBoxBase tb = (TextBoxBase)this.ActiveControl;
                tb.Copy();
            } else if (this.ActiveControl is IconView) {
                IconView iv = (IconView)this.ActiveControl;
                iv.Copy();
            }
        }
        
        /// <summary>
        /// Pastes into a focused text box or the icon view; other controls are ignored.
        /// </summary>
        private void pasteMenuItem_Click(object sender, System.EventArgs e) {
            if (this.ActiveControl is TextBoxBase) {
                TextBoxBase tb = (TextBoxBase)this.ActiveControl;
                tb.Paste();
            } else if (this.ActiveControl is IconView) {
                IconView iv = (IconView)this.ActiveControl;
                iv.Paste();
            }
        }

        /// <summary>
        /// Text boxes get text editing commands; the icon view also allows delete when something is
        /// selected; for any other control everything is disabled.
        /// </summary>
        private void editMenu_Popup(object sender, System.EventArgs e) {
            // Cut and copy need selected text; paste is always offered in a text box, and delete
            // never is.
            if (this.ActiveControl is TextBoxBase) {
                TextBoxBase tb = (TextBoxBase)this.ActiveControl;
                cutMenuItem.Enabled = tb.SelectionLength > 0;
                copyMenuItem.Enabled = tb.SelectionLength > 0;
                pasteMenuItem.Enabled = true;
                deleteMenuItem.Enabled = false;
            } else  if (this.ActiveControl is IconView) {
                IconView iv = (IconView)this.ActiveControl;
                cutMenuItem.Enabled = iv.SelectionLength > 0;
                copyMenuItem.Enabled = iv.SelectionLength > 0;
                pasteMenuItem.Enabled = true;
                deleteMenuItem.Enabled = iv.SelectionLength > 0;
            } else {
                cutMenuItem.Enabled = false;
                copyMenuItem.Enabled = false;
                pasteMenuItem.Enabled = false;
                deleteMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Delete is carried out only by the icon view.
        /// </summary>
        private void deleteMenuItem_Click(object sender, System.EventArgs e) {
            if (this.ActiveControl is IconView) {
                IconView iv = (IconView)this.ActiveControl;
                iv.Delete();
            }
        }

        /// <summary>
        /// The notes are loaded from an embedded resource by name.
        /// </summary>
        private void releaseNotesMenuItem_Click(object sender, System.EventArgs e) {
            RichTextForm rtf = new RichTextForm("VelveTia: Release Notes", "docs.ReleaseNotes.rtf");
            rtf.Show();
            rtf.BringToFront();
        }

		/// <summary>
		/// Animation runs while any transfer is in progress.
		/// </summary>
		public int InProgressCount {
			set {
				progressButton.Animate = (value > 0);
			}
		}

        /// <summary>
        /// Opened for the previewed album with the signed-in user's status entry as the sender.
        /// </summary>
        private void tellAFriendMenuItem_Click(object sender, System.EventArgs e) {
            TellAFriendForm tell = new TellAFriendForm(JabberClient, PreviewAlbum, mUsersManager[MyUsername]);
            tell.ShowDialog();
        }

		/// <summary>
		/// The wizard is modal, so this window waits until it closes.
		/// </summary>
		private void wizardMenuItem_Click(object sender, System.EventArgs e) {
            WizardForm wizard = new WizardForm();
			wizard.ShowDialog();
        }

        /// <summary>
        /// The session-end query is answered by closing for real rather than hiding, because
        /// Closing otherwise cancels and only hides the window, and then by agreeing that the
        /// session may end. The message is not passed to the base handler.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message msg) {
            if (msg.Msg == WM_QUERYENDSESSION) {
                Debug.WriteLine("Exited VelveTia due to Windows session ending");
                ReallyClose();
                // A result of 1 tells Windows the session may end.
                msg.Result = (IntPtr)1;
            } else {
    	        base.WndProc(ref msg);
            }
        }

        /// <summary>
        /// Separators have empty tooltips and get no image. An image is loaded by the enum name, so
        /// "newalbum" becomes img.newalbum32.png, and ImageIndex points at the entry just added.
        /// </summary>
        private void AddButton(Tool tool) {
            ToolBarButton button = new ToolBarButton();
            button.Tag = tool;
			button.ToolTipText = ToolTips[(int)tool];
            button.Text = ToolText[(int)tool];

            // Separators have empty tooltips, so they get no image and no ImageIndex.
            if (button.ToolTipText.Length > 0) {
            mToolbarImagesWithAlpha.Add(IO.ResourceBitmapNamed("img." + Enum.GetName(typeof(Tool), tool) + "32.png"));
 	        button.ImageIndex = mToolbarImagesWithAlpha.Count - 1;
		    }
            switch(tool) {
                case Tool.seperator1: 
                case Tool.seperator2:
		           // Separators are drawn as gaps and raise no useful click.
		           button.Style = ToolBarButtonStyle.Separator;
                break;
                default: 
				  button.Style = ToolBarButtonStyle.PushButton;
				break;
            }
            toolBar.Buttons.Add(button);
        }

        /// <summary>
        /// Buttons are identified by the Tool stored in their Tag. The view buttons also swap which
        /// of the two is enabled.
        /// </summary>
        private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e) {
            switch((Tool)e.Button.Tag) {
                case Tool.newalbum:
                    // The new album button opens the wizard, not the plain new album dialog.
                    wizardMenuItem_Click(sender, e);
                    break;
                case Tool.invite:
                    albumView.inviteUserMenuItem_Click(sender, e);
                    break;
                case Tool.addpicture:
                    addPictureMenuItem_Click(sender, e);
                    break;
                case Tool.comment:
                    albumView.addCommentAlbumMenuItem_Click(sender, e);
                    break;
                case Tool.iconview:
                    // Switching views also swaps which view button is enabled, so only the other
                    // view can be picked next.
                    viewIconButton_Click(sender, e);
                    ((ToolBar)sender).Buttons[(int)Tool.iconview].Enabled = false;
                    ((ToolBar)sender).Buttons[(int)Tool.filmstripview].Enabled = true;
                    break;
                case Tool.filmstripview:
                    viewFilmstripButton_Click(sender, e);
                    ((ToolBar)sender).Buttons[(int)Tool.iconview].Enabled = true;
                    ((ToolBar)sender).Buttons[(int)Tool.filmstripview].Enabled = false;
                    break;
                case Tool.tellafriend:
                    // Only the owner of the previewed album may use tell a friend.
                    if (PreviewAlbum.Owner.Equals(MyUsername)) {
                        TellAFriendForm tell = new TellAFriendForm(JabberClient, PreviewAlbum, mUsersManager[MyUsername]);
                        tell.ShowDialog();
                    } else {
                        MessageBox.Show("You don't own: "+PreviewAlbum.AlbumName+" "+PreviewAlbum.Owner+" does.");
                    }
                    break;
                case Tool.help:
                    StartupForm.ShowHelp();
                    break;
            }
		}

		/// <summary>
		/// Remembers which user list was clicked last, since both share one context menu.
		/// </summary>
		private void usersListView_Click(object sender, System.EventArgs e) {
			lastListViewClicked = (ListView)sender;
		}

		/// <summary>
		/// Shared by both user lists, so double-clicking an offline user also opens a chat window.
		/// </summary>
		private void onlineUsersListView_DoubleClick(object sender, System.EventArgs e) {
			ListView lv = (ListView)sender;
			if (lv.SelectedItems.Count==1) {
				ListViewItem lvi = lv.SelectedItems[0];
                ChatWindow cw = ChatWindow.GetWindow(mJabberClient, lvi.Text);
				cw.Show();
				cw.BringToFront();
				cw.Activate();
			}
		}

		/// <summary>
		/// Delete on a selected user removes them from the roster, unless albums are shared with
		/// them, in which case the count is shown instead.
		/// </summary>
		private void onlineUsersListView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {
			if (e.KeyCode == Keys.Delete) {
				ListView lv = (ListView)sender;
				if (lv.SelectedItems.Count==1) {
					ListViewItem lvi = lv.SelectedItems[0];
                    string username = lvi.Text;
                    PresenceStatus status = mUsersManager[username];
                    ArrayList sharedAlbums = mAlbumsManager.AlbumsForUser(username);
                    int numShared = (sharedAlbums == null) ? 0 : sharedAlbums.Count;
                    if (numShared == 0) {
                        IQ iq = new RosterIQ(mJabberClient.Document);
                        iq.Type = IQType.set;
                        Roster r = (Roster)iq.Query;
                        Item item = r.AddItem();
                        item.Subscription = Subscription.remove;
                        item.JID = username+"@"+mJabberClient.Server;
                        mJabberClient.Tracker.BeginIQ(iq, new IqCB(this.RosterRemoveCallback), username);
                    } else {
                    	// One shared album reads "an album", three read "3 Albums".
                    	string where = (numShared==1) ? "an album" : (numShared + " Albums");
                        MessageBox.Show("You are sharing "+where+" with "+username, "VelveTia: can't delete user");
                    }
				}
			}
		}

        /// <summary>
        /// Splits the bar's height evenly among the maximised panels after the collapsed panels and
        /// 5 gaps of Spacing are taken off. With a 561-pixel bar, spacing 8, and all four panels
        /// open, each gets (561 - 40) / 4 = 130. Panels are stacked top to bottom in the order
        /// online, offline, comments, details, 8 pixels apart, so each Top must be set after the
        /// panel above has its height.
        /// </summary>
        private void layoutCPBs() {
            int totalHeight = collapsiblePanelBar.Height;
            // Column widths are refreshed as well, since the panel widths may have changed.
            onlineUsersColumn.Width = MaxColumnWidth(onlineUsersListView);
            offlineUsersColumn.Width = MaxColumnWidth(offlineUsersListView);
    
            int expandableCount = 
                ((onlineUsersPanel.PanelState == PanelState.Maximised) ? 1 : 0 ) + 
                ((offlineUsersPanel.PanelState == PanelState.Maximised) ? 1 : 0 ) + 
                ((commentsPanel.PanelState == PanelState.Maximised) ? 1 : 0 ) + 
                ((detailsPanel.PanelState == PanelState.Maximised) ? 1 : 0 );

            int takenOfFixed = 
                5 * collapsiblePanelBar.Spacing +
                ((onlineUsersPanel.PanelState == PanelState.Maximised) ? 0 : onlineUsersPanel.Height) +
                ((offlineUsersPanel.PanelState == PanelState.Maximised) ? 0 : offlineUsersPanel.Height) +
                ((commentsPanel.PanelState == PanelState.Maximised) ? 0 : commentsPanel.Height) +
                ((detailsPanel.PanelState == PanelState.Maximised) ? 0: detailsPanel.Height);

            // With every panel collapsed nothing is resized or moved, which also avoids dividing
            // by zero.
            if (expandableCount > 0) {
                int toShare = (totalHeight - takenOfFixed) / expandableCount;
                if (onlineUsersPanel.PanelState == PanelState.Maximised)
                    onlineUsersPanel.Height = toShare;
                // Each Top is set even when the panel above is collapsed, so the stack stays 8
                // pixels apart.
                offlineUsersPanel.Top = onlineUsersPanel.Bottom + 8;

                if (offlineUsersPanel.PanelState == PanelState.Maximised)
                    offlineUsersPanel.Height = toShare;
                commentsPanel.Top = offlineUsersPanel.Bottom + 8;

                if (commentsPanel.PanelState == PanelState.Maximised)
                    commentsPanel.Height = toShare;
                detailsPanel.Top = commentsPanel.Bottom + 8;

                if (detailsPanel.PanelState == PanelState.Maximised)
                    detailsPanel.Height = toShare;
            }			
        }
        
        /// <summary>
        /// Any resize of the bar reruns the panel layout.
        /// </summary>
        private void collapsiblePanelBar_Resize(object sender, System.EventArgs e) {
            layoutCPBs();
        }

        /// <summary>
        /// The tooltip shows the full name, or the username when no last name is known.
        /// </summary>
        private void onlineUsersListView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            ListView lv = (ListView)sender;
            ListViewItem lvi = lv.GetItemAt(e.X, e.Y);
            if (lvi==null)
                toolTip.RemoveAll();
            else {
                string username = lvi.Text;
                // The status entry for the hovered name gives the first and last name.
                PresenceStatus status = mUsersManager[username];
                string fullname = (status.LastName==null) ? username : status.FirstName+" "+status.LastName;
                // The tooltip is set on the whole list, so it follows whichever row the pointer is
                // over.
                toolTip.SetToolTip(lv, fullname);
            }
        }

        /// <summary>
        /// Only completed files are included, sorted by full path.
        /// </summary>
        private ArrayList GetFilesInCurrentAlbum() {
            ArrayList files = new ArrayList();
            foreach(FileElement fe in PreviewAlbum.FilesArray)
                if (fe.IsComplete)
                    files.Add(fe.FullPath);
            // Sorting full paths puts pictures in path order for the slide show.
            files.Sort();
            return files;
        }

        private void slideShowMenuItem_Click(object sender, System.EventArgs e) {
            bool OpenGL = IO.GetRegBool("GLScreenSaver");
            ArrayList files = GetFilesInCurrentAlbum();
            // A slide show needs at least two pictures; the OpenGL setting chooses which form runs
            // it.
            if (files.Count>1) {
                // Both forms get the same sorted list of complete files.
                Form ss = (OpenGL) ? (Form)new GLSlideShowForm(files) : (Form)new SlideShow(files);
                ss.Show();
            }
        }

        /// <summary>
        /// The screen saver setting stores the previewed album's folder.
        /// </summary>
        private void setScreenSaverMenuItem_Click(object sender, System.EventArgs e) {
			// Stores the folder of the previewed album under ScreenSaverAlbum.
			IO.SetReg("ScreenSaverAlbum", PreviewAlbum.Dir);
        }
	}
}
