using System;
using System.Collections;
using System.IO;
using System.Xml;
using bedrock.util;
using velvetia.util;

namespace velvetia.protocol {
	/// <summary>
	/// When this user last opened each picture (by its album-relative path), kept in
	/// AppRootDir\LastSeen.xml, so pictures changed since can be marked new.
	/// </summary>
	[RCS("$Header$")]
	public class LastSeenManager {
		private static LastSeenManager mInstance;
		private Hashtable mSeen = new Hashtable();
		private string mPath = Path.Combine(IO.AppRootDir, "LastSeen.xml");

		public static LastSeenManager Instance() {
			if (mInstance == null)
				mInstance = new LastSeenManager();
			return mInstance;
		}

		private LastSeenManager() {
			if (!File.Exists(mPath))
				return;
			XmlDocument doc = new XmlDocument();
			doc.Load(mPath);
			foreach (XmlElement e in doc.DocumentElement.ChildNodes)
				mSeen[e.GetAttribute("path")] = DateTime.Parse(e.GetAttribute("seen")).ToUniversalTime();
		}

		/// <summary>Whether the picture was opened at or after lastMod.</summary>
		public bool Seen(string relPath, DateTime lastMod) {
			object seen = mSeen[relPath];
			return seen != null && (DateTime)seen >= lastMod.ToUniversalTime();
		}

		public void See(string relPath) {
			mSeen[relPath] = DateTime.UtcNow;
			XmlDocument doc = new XmlDocument();
			XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("lastseen"));
			foreach (string path in mSeen.Keys) {
				XmlElement e = (XmlElement)root.AppendChild(doc.CreateElement("file"));
				e.SetAttribute("path", path);
				e.SetAttribute("seen", ((DateTime)mSeen[path]).ToString("u"));
			}
			IO.SaveXmlNode(root, mPath);
		}
	}
}
