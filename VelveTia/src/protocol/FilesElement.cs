using System;
using System.Collections;
using System.IO;
using System.Xml;
using jabber.protocol;
using jabber.xml;
using bedrock.util;
using velvetia.util;

namespace velvetia.protocol {
	/// <summary>&lt;files xmlns="velvetia:files"&gt;: an album's file list, kept as its Files.xml.</summary>
	[RCS("$Header$")]
	public class FilesElement : Element {
		private AlbumElement mAlbum;
		private ArrayList mFiles, mAllFiles;

		public FilesElement(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc) { }

		/// <summary>The album's Files.xml, or an empty list when it has none yet.</summary>
		public static FilesElement LoadFiles(AlbumElement album) {
			FilesElement files;
			try {
				files = (FilesElement)IO.LoadXmlNode(album.FilesPath);
			} catch (Exception) {
				ElementDocument doc = new ElementDocument();
				doc.AddFactory(new Factory());
				doc.LoadXml("<files xmlns='" + URI.FILES + "'/>");
				files = (FilesElement)doc.DocumentElement;
				// A member's first sync sends this file to the master, so a new album has one.
				if (!File.Exists(album.FilesPath))
					IO.SaveXmlNode(files, album.FilesPath);
			}
			files.Album = album;
			files.SortAndCacheFiles();
			return files;
		}

		public AlbumElement Album { get { return mAlbum; } set { mAlbum = value; } }

		/// <summary>The visible files, newest first: the icons' order.</summary>
		public ArrayList FilesArray {
			get {
				if (mFiles == null)
					SortAndCacheFiles();
				return mFiles;
			}
		}
		/// <summary>Every file, deleted and hidden ones too.</summary>
		public ArrayList AllFilesArray {
			get {
				if (mAllFiles == null)
					SortAndCacheFiles();
				return mAllFiles;
			}
		}

		public void SortAndCacheFiles() {
			mAllFiles = new ArrayList();
			mFiles = new ArrayList();
			foreach (XmlNode n in ChildNodes) {
				FileElement f = n as FileElement;
				if (f == null)
					continue;
				mAllFiles.Add(f);
				if (!f.Invisible)
					mFiles.Add(f);
			}
			mFiles.Sort();
		}

		public FileElement GetFile(string owner, string filename) {
			foreach (FileElement f in AllFilesArray)
				if (f.Owner.Equals(owner) && f.Filename.Equals(filename))
					return f;
			return null;
		}

		/// <summary>Takes in a copy of another user's entry, in place of ours for that file.</summary>
		public FileElement ImportFile(FileElement remote) {
			FileElement old = GetFile(remote.Owner, remote.Filename);
			if (old != null)
				RemoveChild(old);
			FileElement f = (FileElement)AppendChild(OwnerDocument.ImportNode(remote, true));
			SortAndCacheFiles();
			return f;
		}

		/// <summary>A new file of mine, changed now.</summary>
		public FileElement AddNewFile(string filename, long size) {
			FileElement f = new FileElement(IO.MyUsername, filename, OwnerDocument);
			f.FileSize = size;
			f.LastMod = DateTime.Now;
			AppendChild(f);
			SortAndCacheFiles();
			return f;
		}

		public void RemoveFile(FileElement f) {
			RemoveChild(f);
			SortAndCacheFiles();
		}
	}
}
