/*
 * Keeps each album's copies in step among its online members, using Jabber IQ messages and HTTP
 * transfers. One member is elected master. Every other member uploads its file list (a
 * `<user>_<serial>_Files.xml`) to that master. The master compares the list with its own and saves
 * a `_Delta.xml` naming what it has and what it needs. It then sends an IQ pointing to that delta.
 * The member downloads the delta, fetches the files listed as had, and uploads the files listed as
 * needed. All HTTP completions come back through Http_FileComplete, which dispatches by file name.
 * Start must run before any of this, because it creates the tables used later.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Xml;
using bedrock.util;
using System.Diagnostics;
using System.Threading;

using velvetia.util;
using velvetia.http;
using velvetia.protocol;
using jabber;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.connection;

namespace velvetia.client {
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/SyncController.cs,v 1.19 2003/05/17 01:28:24 devuser Exp $")]
  public class SyncController {
	private JabberClient mJabberClient;
	private AlbumManager mAlbumsManager;
	private UsersManager mUsersManager;
	private HttpClient   mHttpClient;
	private HttpServer   mHttpServer;
	/// <summary>
	/// Maps each pending join timer to the album it was started for.
	/// </summary>
	private Hashtable    mOutstandingTimers = new Hashtable();
	/// <summary>
	/// Keyed by owner/album/fileOwner/filename. It records a file coming in to the master from one
	/// user, plus the other users to tell once it arrives. All access is under a lock on the table.
	/// </summary>
	private Hashtable    mInboundStateTable;
	/// <summary>
	/// Per-user counter, so each delta file sent to a user gets a new name.
	/// </summary>
	private Hashtable	 mUserDeltas;
	/// <summary>
	/// False until five seconds after Start. Until then, login and logout events trigger no
	/// elections.
	/// </summary>
	private bool		 mLoginDelayComplete;
	private System.Windows.Forms.Timer mStartupTimer;

	public delegate void RemoteFileDeletedEvent(AlbumElement g, FileElement f);
	public delegate void RemoteCaptionChangedEvent(AlbumElement g, FileElement f);
		
	/// <summary>
	/// Raised with the local album and file after a remote deletion or caption change has been
	/// applied.
	/// </summary>
	public RemoteFileDeletedEvent RemoteFileDeleted;
	public RemoteCaptionChangedEvent RemoteCaptionChanged;

	/// <summary>
	/// Set by the constructor, so Instance returns the most recently constructed controller.
	/// </summary>
	private static SyncController instance;
	public static SyncController Instance() {
	  return instance;
	}
	
	public SyncController(JabberClient jabberClient,
	                      HttpClient httpClient, HttpServer httpServer,
	                      UsersManager um, AlbumManager gm) {
	  // Raises the per-host HTTP connection cap so several transfers to one peer can run at once.
	  ServicePointManager.DefaultConnectionLimit = 16;
	  instance = this;
	  mHttpClient = httpClient;
	  mHttpClient.HttpClientComplete
		+= new ProgressHandler(Http_FileComplete);
	  mHttpServer = httpServer;
	  mHttpServer.HttpServerComplete
		+= new ProgressHandler(Http_FileComplete);

	  mJabberClient = jabberClient;
	  // Each XPath selects an IQ of type set whose gallery element has the given action. The three
	  // actions are delta, accept and caption.
	  mJabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='delta']",new ProtocolHandler(GotDeltaMessage));
	  mJabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='accept']",new ProtocolHandler(GotAcceptMessage));
	  mJabberClient.AddCallback("self::iq[@type='set']/ip:query/ip:gallery[@action='caption']",new ProtocolHandler(GotCaptionMessage));
  
	  um.UserLoggedIn += 
		new UsersManager.UserHandler(UsersManager_UserLoggedIn);
	  um.UserLoggedOut +=
		new UsersManager.UserLoggedOutHandler(UsersManager_UserLoggedOut);
	  mUsersManager = um;
	  mAlbumsManager = gm;
	  mAlbumsManager.MemberJoinedAlbum +=
		  new AlbumManager.AlbumUserHandler(AlbumsManager_MemberJoinedAlbum);
	  mAlbumsManager.MemberLeftAlbum +=
		  new AlbumManager.AlbumUserHandler(AlbumsManager_MemberLeftAlbum);
	  mAlbumsManager.LocalFilesChanged +=
		  new AlbumManager.FilesChangedHandler(AlbumsManager_LocalFilesChanged);
	}

	/// <summary>
	/// Recreates both tables, so deltas and inbound records from an earlier run are dropped. The
	/// timer is a Windows Forms timer, so its tick runs on the UI thread.
	/// </summary>
	public void Start() {
	  mInboundStateTable = new Hashtable();
	  mUserDeltas = new Hashtable();

	  mLoginDelayComplete = false;
	  mStartupTimer = new System.Windows.Forms.Timer();
	  mStartupTimer.Interval = 5000;
	  mStartupTimer.Tick += new EventHandler(AfterLogin);
	  mStartupTimer.Start();
	  Debug.WriteLine("starting to wait for presence packets to arrive.");
	}

	/// <summary>
	/// Runs once: the timer is stopped and released on the first tick. It then elects a master for
	/// each of this user's albums, in sorted order. This also covers the logins that were ignored
	/// during the delay.
	/// </summary>
	private void AfterLogin(object sender, EventArgs args) {
	  mStartupTimer.Stop();
	  mStartupTimer.Dispose();
	  mStartupTimer = null;
	  mLoginDelayComplete = true;
	  Log.Message("electing masters for the first time.");
	  ArrayList albums = mAlbumsManager.AlbumsForUser(IO.MyUsername);
	  if (albums != null && albums.Count > 0) {
		albums.Sort();
		foreach (AlbumElement al in albums)
		  ElectMaster(al);
	  }
	}

	private void UsersManager_UserLoggedIn(object sender,
										   PresenceStatus status) {
	  if (!mLoginDelayComplete)
		return;
	  ElectMasterForUsersAlbums(status.Username,true);
	}

	private void UsersManager_UserLoggedOut(object sender,string username) {
	  // Queued requests for the departed user are cleared even during the startup delay.
	  mHttpClient.ClearRequestQueueForUser(username);
	  if (!mLoginDelayComplete)
		return;
	  ElectMasterForUsersAlbums(username,false);
	}

	/// <summary>
	/// On login, an album with an online master is reelected only when that master was judged local
	/// and the newcomer is not local. An album with no master is always elected. On logout, the
	/// album is reelected if the master left. If only one online user is still listed, the master
	/// is cleared instead.
	/// </summary>
	private void ElectMasterForUsersAlbums(string username, bool isLoggingIn){
	  ArrayList albums = mAlbumsManager.AlbumsForUser(username);
	  if (albums == null || albums.Count == 0) {
		if (isLoggingIn)
		  Debug.WriteLine(username+" on roster for no reason...");
		return;
	  }
	  foreach (AlbumElement al in albums) {
		if (isLoggingIn) {
		  PresenceStatus userStatus = mUsersManager[username];
		  if (al.Master != null) {
			PresenceStatus masterStatus = mUsersManager[al.Master];
			if (masterStatus == null){
			  Debug.WriteLine("*** "+al.Master+" is master of "+al.Key+" but isn't showing up as online!");
			  continue;
			}
			// check if our earlier local estimate was wrong
			if (al.MasterIsLocal && !userStatus.IsLocal) {
			  Debug.WriteLine(al.Master+" is local master of "+al.Key+" but "+username+" isn't local, so we're reelecting");
			  ElectMaster(al);
			  continue;
			}
		  }  else {
			ElectMaster(al);
		  }
		} else {// logging out			
		  if (al.Master != null) {
			if (al.Master.Equals(username)) { // the master just left
			  ElectMaster(al);
			} else if (mUsersManager.OnlineUsersForAlbum(al).Count==1) {
		      al.Master = null;
			  Log.Message("No one else left online",
					"Clearing master for "+al.Key,LogType.all);
			}
		  }
		}
	  }
	}


	/// <summary>
	/// Scans online members in list order. With fewer than two online, nobody is elected. Otherwise
	/// the first open user wins. If no one is open and everyone is local, the first local user wins
	/// and MasterIsLocal is set. If neither applies, the first user wins and UseGateway is set. For
	/// example, A (local), B (open), C gives B. A and C both local gives A, local. A local with C
	/// remote gives A through the gateway. The member count is returned.
	/// </summary>
	public int ElectMaster(AlbumElement alb) {
	  bool useGateway = false;
	  bool iAmMasterAndLocal = false;
	  string newMaster = null;
	  string me        = mJabberClient.User;
	  string firstLocal = null;
	  string firstOpen  = null;
	  string first      = null;
	  int localUserOnline=0;
	  int onlineUsers = 0;

	  // list all users online for this album, and figure out who should be master
	  
	  ArrayList onlineUsersOnAlbum = mUsersManager.OnlineUsersForAlbum(alb);
	  foreach (PresenceStatus ps in onlineUsersOnAlbum) {
		string username = ps.Username;
		onlineUsers++;
		if (first == null)
		  first = username;
		if (ps.IsLocal) {
		  if (firstLocal == null)
			firstLocal = username;
		  localUserOnline++;
		}
		if (ps.IsOpen && firstOpen == null)
		  firstOpen = username;
	  }
	  if (onlineUsers > 1) {
		if (firstOpen != null) {
		  newMaster = firstOpen;
		} else if (onlineUsers == localUserOnline) {
		  newMaster = firstLocal;
		  iAmMasterAndLocal = true;
		} else {
		  useGateway = true;
		  newMaster = first;
		}
	  }  else {
		Log.Message("Nobody else online for "+alb.Key,
					"Nobody elected master",LogType.debug);
	  }
	  // An unchanged result, including nobody before and after, leaves the album untouched and
	  // starts no sync.
	  if (!Same(alb.Master,newMaster)) {
		Log.Message("Master election for "+alb.Key,
					((newMaster == null)?"nobody":newMaster) +" replaced "+
					((alb.Master == null)?"nobody":alb.Master)+" ("+
					onlineUsers+" users online)",
					LogType.eventlog);
		alb.Master = newMaster;
		alb.MasterIsLocal = iAmMasterAndLocal;
		alb.UseGateway = useGateway;
		if (newMaster != null){
		  if (newMaster.Equals(mJabberClient.User)){
			if (useGateway)
			  Debug.WriteLine("I got elected as master of "+alb.Key+", but will be serving through the gateway.");
		  } else {
			if (useGateway)
			  Debug.WriteLine("elected "+newMaster+" as master for "+alb.Key+" going to sync through gateway.");
			// A new master other than us receives our file list straight away.
			SyncAlbum(alb);
		  }
		}
	  }
	  return onlineUsers;
	}

	private bool Same(string a, string b) {
	  if (a==null && b == null)
		return true;
	  if (a!=null && b!=null && a.Equals(b))
		return true;
	  return false;
	}

	private string UrlPath(AlbumElement album, string fileOwner,
						   string filename) {
	  PresenceStatus ps = mUsersManager[album.Master];
	  bool useGateway = album.UseGateway;
	  System.Text.StringBuilder url = new System.Text.StringBuilder(256);
	  url.Append("http://");
	  url.Append((useGateway)?IO.GatewayAddress:
				 ((album.MasterIsLocal)?ps.InternalIPAddress:
				  ps.ExternalIPAddress));
	  url.Append(':');
	  url.Append((useGateway)?"9999":ps.HttpPort);
	  url.Append('/');
	  url.Append(album.Owner);
	  url.Append('/');
	  url.Append(IO.UrlEncode(album.AlbumName));
	  if (fileOwner != null) {
		url.Append('/');
		url.Append(fileOwner);
	  }
	  url.Append('/');
	  url.Append(IO.UrlEncode(filename));
	  return url.ToString();
	}
	
		
	/// <summary>
	/// Shared by all instances and only ever incremented, so successive uploads get distinct names:
	/// `&lt;user&gt;_0_Files.xml`, then `&lt;user&gt;_1_Files.xml`.
	/// </summary>
	private static int sync_serial = 0;

	// asynchronously put our Files.xml to the album's master

	private void SyncAlbum(AlbumElement album) {
	  Debug.WriteLine("SyncController SyncAlbum("+album+")");
	  string path = album.FilesPath;
	  string url = UrlPath(album,null,mJabberClient.User+"_"+sync_serial++
						   +"_Files.xml");
	  string guid = Guid.NewGuid().ToString();

	  mHttpClient.AsyncPutFileToUrl(album.Master,path,url,0,guid,album); 
	}
		

	/*
	 * Delta stuff...
	 */

	private void DeltaCallback(object sender, IQ i, object data) {
	}

	/// <summary>
	/// The first delta sent to a user is serial 1, then 2, and so on. The delta is saved in the
	/// album directory, which is where the recipient fetches it from over HTTP. The IQ only names
	/// the file.
	/// </summary>
	private void SendAlbumDeltaToUser(AlbumElement album,XmlNode delta, string username) {
	  int delta_serial = 0;
	  object o;
	  if ((o = mUserDeltas[username]) != null)
		delta_serial = (int)o;
	  mUserDeltas[username] = ++delta_serial;
	  string fn = username+"_"+delta_serial+"_Delta.xml";
	  IO.SaveXmlNode(delta,Path.Combine(album.Dir,fn));
	  AlbumIQ iq = AlbumIQ.FileIQ(mJabberClient,username,album.Owner,album.AlbumName,fn);
	  mJabberClient.Tracker.BeginIQ(iq,new IqCB(DeltaCallback),null);
	}

	// LOCAL DELTA NOTIFICATIONS:
	// ie: called when we notice a change that we did, not the remote

	private void CaptionCallback(object sender, IQ i, object data) {
	}


	/// <summary>
	/// The sender must be the AlbumElement. Each online member other than us gets a caption IQ,
	/// which GotCaptionMessage handles on the receiving side.
	/// </summary>
	public void AlbumView_LocalCaptionChanged(object sender,int index) {
	  AlbumElement album = (AlbumElement)sender;
	  FileElement changedFile = album.GetFileAtIndex(index);
	  ArrayList online = mUsersManager.OnlineUsersForAlbum(album);
	  foreach(PresenceStatus ps in online) {
		if (ps.Username.Equals(IO.MyUsername))
		  continue;
		AlbumIQ iq = AlbumIQ.CaptionIQ(mJabberClient,ps.Username,album,
									   changedFile);
		mJabberClient.Tracker.BeginIQ(iq,new IqCB(CaptionCallback),null);
	  }
	}

	
	/// <summary>
	/// The path must end in owner/album/filename. The uploaded list is read and then deleted
	/// straight away.
	/// </summary>
	private void GotSlaveFiles(string path) {
	  /* i'm the master, serving files in the album, and the slave
	   *  wants to know what files i have...
	   */
	  string[] components = IO.PathComponents(path);
	  string filename = components[components.Length-1];
	  string albumName = components[components.Length-2];
	  string ownerName = components[components.Length-3];
	  // the name is <user>_<serial>_Files.xml, and a user name may hold "_" too
	  string username = filename.Substring(0,filename.LastIndexOf("_",filename.LastIndexOf("_")-1));
	  string rel = ownerName+"/"+albumName;
	  AlbumElement album = mAlbumsManager[rel]; // grab the album as early as possible.
	  if (album == null) {
		Debug.WriteLine("got null album for "+rel+" in GotSlaveFiles! should never happen");
		return;
	  }
	  FilesElement mfe = album.FilesNode; // our local files
	  FilesElement sfe = (FilesElement)IO.LoadXmlNode(path); // remote file
	  sfe.Album = album;
	  IO.SafeDelete(path);
	  sfe.SortAndCacheFiles();
	  /*
	   * use timestamp to determine direction of transfer and whether
	   * there's a conflict
	   */
	  bool changed = false;
	  // wehave starts as every local file that is complete and visible, or deleted. Entries are
	  // removed as the slave turns out to match, so what remains is sent as Have.
	  ArrayList wehave = new ArrayList();
	  ArrayList heneeds = new ArrayList();
	  DeltaElement delta = new DeltaElement();
	  foreach (FileElement merge in mfe.AllFilesArray) {
		if (merge.IsComplete && !merge.Hidden || merge.Deleted)
		  wehave.Add(merge);
	  }
	  foreach (FileElement slave in sfe.AllFilesArray) {
		// Only slave entries that are complete and visible, or deleted, are compared. Entries
		// whose owner/filename would resolve outside the album directory are skipped.
		if (!(slave.IsComplete && !slave.Hidden || slave.Deleted)
			|| !IO.IsInside(album.Dir, Path.Combine(slave.Owner,slave.Filename)))
		  continue;
		FileElement merge = mfe.GetFile(slave.Owner,slave.Filename);
		// A file the master lacks is needed. Its ActualSize is zeroed, so the slave's upload will
		// start from byte 0.
		if (merge == null){
		  heneeds.Add(slave);
		  slave.ActualSize = 0;
		  continue;
		}
		int cmp = DateTime.Compare(slave.LastMod,merge.LastMod);
		// When the timestamps are equal, only captions can differ. The later CaptionDate wins. If
		// ours is later, the file stays in wehave so the slave receives our caption.
		if (cmp == 0){
		  if (!merge.IsComplete){
			if (!merge.Deleted)
			  heneeds.Add(merge);
			else
			  wehave.Remove(merge);
			continue;
		  }
		  cmp = DateTime.Compare(slave.CaptionDate,merge.CaptionDate);
		  if (cmp == 0){
			wehave.Remove(merge);
		  } else if (cmp > 0) { // merge is older
			merge.Caption = slave.Caption;
			merge.CaptionDate = slave.CaptionDate;
			wehave.Remove(merge);
			changed = true;
		  }
		} else if (cmp > 0) { // slave copy is more modern than ours
		  wehave.Remove(merge);
		  heneeds.Add(slave);
		  slave.ActualSize = 0;
		  Debug.WriteLine("i'm the master, saying that the slave needs to put "+merge.Key+" to me, because theirs is newer...  slave = "+slave.LastMod.ToString("M/d//yy h:m:s.fffffff")+" mine = "+merge.LastMod.ToString("M/d//yy h:m:s.fffffff"));
		} else {
		  Debug.WriteLine("i'm the master, saying that the slave needs to get "+merge.Key+" from me, because mine is newer...  mine = "+merge.LastMod.ToString("M/d//yy h:m:s.fffffff")+" slave = "+slave.LastMod.ToString("M/d//yy h:m:s.fffffff"));
		}
	  }
	  foreach(FileElement haveFile in wehave) {
		delta.AddHave(haveFile);
		Debug.WriteLine("I have "+haveFile.Owner+"/"+haveFile.Filename);
	  }
	  foreach(FileElement needFile in heneeds) {
		// A deletion the slave reports as newer is applied here: the entry is imported and the
		// local files are removed.
		if (needFile.Deleted) {
		  FileElement f = mfe.ImportFile(needFile);
		  f.DeleteFilesystemStuff();
		  changed = true;
		  Debug.WriteLine("I need to delete "+needFile.Owner+"/"+needFile.Filename);
		  
		  if (RemoteFileDeleted != null) {
			RemoteFileDeleted(album,f);
		  }
		} else {
		  string filePath = ownerName+"/"+albumName+"/"+
			needFile.Owner+"/"+needFile.Filename;
		  lock(mInboundStateTable) {
			InboundFileState ifs = (InboundFileState)mInboundStateTable[filePath];
			// The first sender of a file is recorded. So are the other online members except us,
			// because they will be sent a Have once it arrives. If another sender already has the
			// file inbound, this sender is taken off that notify list, since it holds the file
			// too.
			if (ifs == null) {
			  delta.AddNeed(needFile);
			  mfe.ImportFile(needFile);
			  changed = true;
			  Debug.WriteLine("I need "+needFile.Owner+"/"+needFile.Filename);
			  ifs = new
				InboundFileState(filePath,username);
			  ArrayList onlineOnAlb = mUsersManager.OnlineUsersForAlbum(album);
			  foreach (PresenceStatus ps in onlineOnAlb) {
				if (!ps.Username.Equals(IO.MyUsername)
					&& !ps.Username.Equals(username))
				  ifs.AddUser(ps.Username);
			  }
			  mInboundStateTable[filePath] = ifs;
			} else {
			  if (ifs.From.Equals(username))
				Debug.WriteLine("inbound file from "+username+" ALREADY inbound "+filePath);
			  else
				ifs.RemoveUser(username);
			}
		  }
		}
	  }
	  if (changed) {
		album.UpdateLastMod();
		album.SaveFiles();
	  }
	  // A delta goes back only if it lists something.
	  if (delta.Need.Count + delta.Have.Count > 0)
		SendAlbumDeltaToUser(album,delta,username);
	}
	  /// <summary>
	  /// The incoming album copy carries the changed file as its first child. Its caption and date
	  /// overwrite ours without comparing dates.
	  /// </summary>
	  private void GotCaptionMessage(Object sender, XmlElement element) {
		IQ iq = element as IQ;
		AlbumElement srcAlbum = ((AlbumQuery)iq.Query).Album;
		FileElement fe = (FileElement)srcAlbum.FirstChild;
		AlbumElement localAlbum = mAlbumsManager[srcAlbum.Key];
		if (localAlbum == null)
		  return;
		FileElement localFileElement = localAlbum.FilesNode.GetFile(fe.Owner,fe.Filename);
		if (localFileElement == null){
		  Debug.WriteLine("got caption change for "+fe.Owner+"/"+fe.Filename+"  but it was missing!  SNH");
		  return;
		}

		localFileElement.Caption = fe.Caption;
		localFileElement.CaptionDate = fe.CaptionDate;
		localAlbum.SaveFiles();
		
		Debug.WriteLine("got caption message: "+localAlbum.OuterXml);

		if (RemoteCaptionChanged != null)
		  RemoteCaptionChanged(localAlbum,localFileElement);
	  }

	  /// <summary>
	  /// The transfer id travels in the album's ETag. It is passed with the gateway address and
	  /// port to the HTTP server.
	  /// </summary>
	  private void GotAcceptMessage(Object sender, XmlElement element) {
		IQ iq = element as IQ;
		AlbumElement album = ((AlbumQuery)iq.Query).Album;
		string guid = album.ETag;
		mHttpServer.AcceptSocket(IO.GatewayAddress,9999,guid);
	  }

	  /// <summary>
	  /// The delta path is resolved against the local album and refused if it would lie outside the
	  /// album directory. If no master is set, the sender is adopted as master, because UrlPath
	  /// looks the master up. Completion arrives in GotDeltaFile.
	  /// </summary>
	  private void GotDeltaMessage(Object sender, XmlElement element) {
		IQ iq = element as IQ;
		AlbumElement srcAlbum = ((AlbumQuery)iq.Query).Album;
		string deltaPath = srcAlbum.DeltaFile;
		// resolve our local album 'cuz we got a copy over the net
		srcAlbum = mAlbumsManager[srcAlbum.Key];
		if (srcAlbum == null || !IO.IsInside(srcAlbum.Dir, deltaPath))
		  return;
		if (srcAlbum.Master == null) {
		  srcAlbum.Master = iq.From.User;
		  Debug.WriteLine("got delta from "+srcAlbum.Master+" for "+srcAlbum.Key+" but hadn't elected a master yet.");
		}
		string path = Path.Combine(srcAlbum.Dir,deltaPath);
		string url = UrlPath(srcAlbum,null,deltaPath);
		string guid = Guid.NewGuid().ToString();
		mHttpClient.AsyncGetUrlToFile(srcAlbum.Master,url,path,0,guid,
									  srcAlbum);
	  }

	  /// <summary>
	  /// Applies a master's delta: files the master has are fetched or deleted here, and files it
	  /// needs are uploaded.
	  /// </summary>
	  private void GotDeltaFile(string path) {
		string[] components = IO.PathComponents(path);
		string filename = components[components.Length-1];
		string albumName = components[components.Length-2];
		string ownerName = components[components.Length-3];
		string rel = ownerName+"/"+albumName;
		AlbumElement album = mAlbumsManager[rel]; // grab the album as early as possible.
		if (album == null)
		  return;
		FilesElement fe = album.FilesNode;
		DeltaElement delta = (DeltaElement)IO.LoadXmlNode(path);
		IO.SafeDelete(path);
		foreach (FileElement fd in delta.Have) {
		  // a file that would lie outside the album is not taken
		  if (!IO.IsInside(album.Dir, Path.Combine(fd.Owner,fd.Filename)))
			continue;
		  // if we already have it, we need only the additional bytes
		  long safe = 0;
		  DateTime mtime = DateTime.MinValue;
		  FileElement local = fe.GetFile(fd.Owner,fd.Filename);
		  if (local != null) {
			safe = local.ActualSize;
			mtime = local.LastMod;
		  }
		  FileElement impfe = fe.ImportFile(fd);
		  if (!fd.Deleted) {
			// Resumes only when the local timestamp matches. For example, 4000 local bytes of a
			// 10000-byte file with the same LastMod are requested from offset 4000. If the LastMod
			// differs, the request starts at 0. Nothing is fetched when the size is not larger
			// than the offset.
			long expected = 0;
			if (DateTime.Compare(mtime,fd.LastMod) == 0)
			  expected = safe;
			if (fd.FileSize > expected) {
			  string lpath = Path.Combine(Path.Combine(album.Dir,fd.Owner),
											 fd.Filename);
			  string rpath = UrlPath(album,fd.Owner,fd.Filename);
			  string guid = Guid.NewGuid().ToString();
			  mHttpClient.AsyncGetUrlToFile(album.Master,rpath,lpath,expected,
											 guid,album);
			}
		  } else {
			impfe.DeleteFilesystemStuff();
			if (RemoteFileDeleted != null)
			  RemoteFileDeleted(album,impfe);
		  }
		}
		if (delta.Have.Count > 0) {
		  album.UpdateLastMod();
		  album.SaveFiles();
		}
		foreach (FileElement fd in delta.Need) {
		  if (!IO.IsInside(album.Dir, Path.Combine(fd.Owner,fd.Filename)))
			continue;
		  Debug.WriteLine("master ("+album.Master+") needs: "+fd.Filename);
		  // local path for source, remote path for ultimate dest
		  string lpath = Path.Combine(Path.Combine(album.Dir,fd.Owner),
										 fd.Filename);
		  string rpath = UrlPath(album,fd.Owner,fd.Filename);
		  string guid = Guid.NewGuid().ToString();
		  // The offset is the ActualSize the master reported, which GotSlaveFiles zeroes for files
		  // the master lacks.
		  if (fd.ActualSize >= fd.FileSize) {
			Debug.WriteLine("master asking to start "+fd.Filename+" at "+fd.ActualSize+" which is beyond "+fd.FileSize+" SNH!!!");
		  } else {
			mHttpClient.AsyncPutFileToUrl(album.Master,lpath,rpath,fd.ActualSize,guid,album);
		  }
		}
	  }

	  /// <summary>
	  /// A bare "Files.xml" replaces the Welcome album's file list. Each file not fully present
	  /// locally is then downloaded, resuming at the current local length.
	  /// </summary>
	  private void GetWelcomeAlbum(string path) {
		AlbumElement album =
		  mAlbumsManager["VelveTia/Welcome"];
		FilesElement fe = (FilesElement)IO.LoadXmlNode(path);
		fe.Album = album;
		album.FilesNode = fe;
		fe.SortAndCacheFiles();
		Log.Message("getting VelveTia/Welcome album");
		foreach(FileElement f in fe.FilesArray) {
		  string lpath = Path.Combine(Path.Combine(album.Dir,f.Owner),f.Filename);
		  string rpath = "http://www.velvetia.example/VelveTia/Welcome/VelveTia/"+f.Filename;
		  int safeToStart = 0;
		  FileInfo fi = new FileInfo(lpath);
		  if (fi.Exists) {
			safeToStart = (int)fi.Length;
			f.UpdateActualSize();
		  }
		  if (f.FileSize > safeToStart)
			mHttpClient.AsyncGetUrlToFile("VelveTia",rpath,lpath,safeToStart,null,null);
		}
	  }

	  /*
	   * LOCAL SYNCCONTROLLERS
	   */

	  public void AlbumsManager_LocalFilesChanged(AlbumElement album, ArrayList files) {
		// With no master, nothing is sent, and hidden files are ignored. A master pushes a Have
		// delta to every other online member. Any other member uploads its file list so the master
		// can compute the delta.
		string neigh = album.Master;
		if (neigh == null)
		  return;
		ArrayList pertinent = new ArrayList();
		foreach (FileElement f in files)
		  if (!f.Hidden)
			pertinent.Add(f);

		if (pertinent.Count == 0)
		  return; // nothing to do...
	
		if (neigh.Equals(mJabberClient.User)) {
		  DeltaElement delta = new DeltaElement();
		  foreach (FileElement f in pertinent)
			delta.AddHave(f);
		  ArrayList online = mUsersManager.OnlineUsersForAlbum(album);
		  foreach(PresenceStatus ps in online) {
			if (ps.Username.Equals(IO.MyUsername))
			  continue;
			SendAlbumDeltaToUser(album,delta,ps.Username);
		  }
		} else {
		  SyncAlbum(album);
		}
	  }

	  private void AlbumsManager_MemberJoinedAlbum(object sender, string username, AlbumElement album) {
		// Election waits five seconds after a join. The table lets the tick handler find the album
		// this timer belongs to.
		System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
		t.Interval = 5000;
		t.Tick += new EventHandler(AfterJoinStartup);
		mOutstandingTimers[t] = album;
		t.Start();
	  }
	
	  /// <summary>
	  /// Each join timer fires once and is then removed from the table and disposed.
	  /// </summary>
	  private void AfterJoinStartup(object sender, EventArgs args) {
		System.Windows.Forms.Timer t = (System.Windows.Forms.Timer)sender;
		AlbumElement album = (AlbumElement)mOutstandingTimers[t];
		mOutstandingTimers.Remove(t);
		t.Stop();
		t.Dispose();
		Log.Message("electing master after join for "+album);
		ElectMaster(album);
	  }

	  private void AlbumsManager_MemberLeftAlbum(object sender, string username,
												 AlbumElement album) {
		// A departing non-master leaves the election unchanged.
		if (album.Master != null && album.Master.Equals(username))
		  ElectMaster(album);
	  }

	  // HTTP client stuff

	  private void Http_FileComplete(object source,util.ProgressArgs args) {
		// Only finished inbound transfers are handled. The order matters: `_Files.xml` is tested
		// before the exact name "Files.xml", so a member's list never reaches GetWelcomeAlbum.
		if (!args.inbound)
		  return;
		if (args.isAborted)
		  return;
		if (args.path.EndsWith("ip.php.txt"))
		  return;
		if (args.path.EndsWith("_Files.xml")) {
		  GotSlaveFiles(args.path);
		  return;
		}
		if (args.path.EndsWith("_Delta.xml")) {
		  Debug.WriteLine("Got Delta file "+args.path+" from "+args.username);
		  GotDeltaFile(args.path);
		  return;
		}
		if (Path.GetFileName(args.path).Equals("Files.xml")) {
		  GetWelcomeAlbum(args.path);
		  return;
		}
	
		FileElement fe;
		// Any other file is album content. If it was recorded as inbound to the master, every user
		// on its notify list is sent a Have delta for it, and the record is then dropped.
		fe = mAlbumsManager.FileElementAtPath(args.path);
		lock(mInboundStateTable) {
		  InboundFileState inbound=(InboundFileState)mInboundStateTable[fe.RelPath];
		  if (inbound != null) {
			if (!args.isAborted) {
			  DeltaElement delta = new DeltaElement();
			  delta.AddHave(fe);
			  foreach(string username in inbound.Outbound)
				SendAlbumDeltaToUser(fe.Album,delta,username);
			}
			mInboundStateTable.Remove(fe.RelPath);
		  }
		}
	  }
  }
}
