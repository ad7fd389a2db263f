namespace velvetia.client {
	using System.Collections;
	
	using jabber;
	using jabber.protocol.iq;
	
	using jabber.connection;

	using velvetia.protocol;
	using velvetia.util;
	using bedrock.util;

	/// <summary>
	/// Container class that notes the status of a file from Upload to Uploader.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/InboundFileState.cs,v 1.1.1.1 2003/02/27 03:52:16 cvsuser Exp $")]
	public class InboundFileState
	{
		private string mRelPath;
		private string mFrom;
		private ArrayList mOutboundUsers;
		
		/// <summary>
		/// Initializes a new instance of InboundFileState.
		/// </summary>		
		/// <param name="relpath">The relative path to the file being uploaded.</param>
		/// <param name="from">The user that is uploading the file.</param>
		public InboundFileState(string relpath, string from)
		{
			RelPath = relpath;
			From = from;
			// Created here so Outbound is never null.
			mOutboundUsers = new ArrayList();
		}
		
		/// <summary>
		/// Indicates that we are sending to another user.
		/// </summary>
		/// <param name="username"></param>
		public void AddUser(string username)
		{
			// Duplicates are kept. Adding the same name twice needs two RemoveUser calls to clear
			// it.
			mOutboundUsers.Add(username);
		}
		
		/// <summary>
		/// Indicates that we are done sending to another user.
		/// </summary>
		/// <param name="username"></param>
		public void RemoveUser(string username)
		{
			// Removes only the first matching entry. A name that is not in the list is ignored.
			mOutboundUsers.Remove(username);
		}

		/// <summary>
		/// The relative path to the file.
		/// </summary>
		public string RelPath
		{
			get
			{
				return mRelPath;
			}
			set
			{
				mRelPath = value;
			}
		}

		/// <summary>
		/// The user from whom the original file came from.
		/// </summary>
		public string From
		{
			get
			{
				return mFrom;
			}
			set
			{
				mFrom = value;
			}
		}

		/// <summary>
		/// Read-only. List of users that we are currently sending this file to.
		/// </summary>
		public ArrayList Outbound
		{
			// Returns the live list, not a copy. Changes made by callers change this state, so
			// "read-only" only means the property has no setter.
			get
			{
				return mOutboundUsers;
			}
		} 
	}
}
