/*
 * Holds one album entry: its relative path, caption, thumbnail bitmap and modification time. Seen
 * is answered by LastSeenManager from the path and that time.
 */
namespace velvetia.client
{
	using System;
	using System.Drawing;

	using velvetia.protocol;

	using RCSAttribute = bedrock.util.RCSAttribute;

	[RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/IconViewItem.cs,v 1.1.1.1 2003/02/27 03:52:14 devuser Exp $")]
	public class IconViewItem : IDisposable
	{
		private String	mRelPath;
		private String	mCaption;
		private Bitmap	mImage;
		private DateTime mLastMod;

		public IconViewItem(String relPath, String caption, Bitmap image, DateTime lastmod)
		{
			mRelPath = relPath;
			mCaption = caption;
			mImage = image;
			mLastMod = lastmod;
		}
		
		public String RelPath		{ get { return mRelPath; } }
		public String Caption		{ get { return mCaption; } }
		public Bitmap Image			{ get { return mImage; } }
		public DateTime LastMod		{ get { return mLastMod; } }
		public bool Seen			{ get { return LastSeenManager.Instance().Seen(RelPath, LastMod); } }

		/// <summary>
		/// Disposes the bitmap handed to the constructor, so other holders must not use it
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			Image.Dispose();
			mImage = null;
		}
	}
}
