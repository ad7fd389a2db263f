namespace velvetia.client {

	using System;
	using System.Drawing;
	using System.Windows.Forms;
	
	using bedrock.util;

	/// <summary>
	/// EventArgs that carries the path and selection rectangle for the currently 
	/// selected image.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/ImageSelectionArgs.cs,v 1.1.1.1 2003/02/27 03:52:16 cvsuser Exp $")]
	public class ImageSelectionArgs : EventArgs
	{
		/// <summary>
		/// The path to the selected image.
		/// </summary>
		public readonly string Path;
		
		/// <summary>
		/// The rectangle that is to be used as the thumbnail.
		/// </summary>
		public readonly Rectangle Rect;
		
		/// <summary>
		/// Initializes a new instance of ImageSelectionArgs. Saves the passed
		/// path and rectangle as public, read-only fields.
		/// </summary>
		/// <param name="path">The path to the image selected.</param>
		/// <param name="rect">The selection rectangle for the image.</param>
		public ImageSelectionArgs(string path, Rectangle rect)
		{
			// Rect is a value type, so this holds its own copy. Later changes to the caller's
			// rectangle do not reach handlers. Path is stored as given, null included.
			Path = path;
			Rect = rect;
		}
	}
}
