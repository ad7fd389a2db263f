/*
 * Shows picture files as a scrollable grid of thumbnails no larger than 64 pixels. A hashtable
 * maps each path to its thumbnail, and an ordered list keeps the display order. AddFile fills
 * both, and OnPaint walks the list to lay the thumbnails out row by row in 68-pixel cells.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using velvetia.util;

namespace velvetia.client
{
	/// <summary>
	/// Scrollable grid of picture thumbnails
	/// </summary>
	public class IconGridControl : System.Windows.Forms.ScrollableControl
	{
		private const int THUMBNAIL_SIZE = 64;
		private const int GAP = 2;

		/// <summary>
		/// Both collections hold the same paths; a duplicate path keeps a single entry in each.
		/// </summary>
		private Hashtable mFiles = new Hashtable();
		private ArrayList mOrderedFiles = new ArrayList();

		public IconGridControl()
		{
		}
		
		public ArrayList Files
		{
			// Returns the internal list itself rather than a copy.
			get { return mOrderedFiles; }
		}
		
		public int Count
		{
			get { return mOrderedFiles.Count; }
		}
		
		private int Columns
		{
			get
			{
				// Width left of the scrollbar divided by the 68-pixel cell pitch; a width of 300
				// with a 17-pixel scrollbar gives 283 / 68 = 4 columns.
				return (Width - SystemInformation.VerticalScrollBarWidth) / 
					(THUMBNAIL_SIZE + 2 * GAP);
			}
		}
		
		private int Rows
		{
			get
			{
				// Ceiling division: 9 files in 4 columns need (9 + 3) / 4 = 3 rows.
				return (mFiles.Count + (Columns - 1)) / Columns;
			}
		}

		public void AddFile(string path)
		{
			// Any failure while loading or scaling is swallowed, and that file is then not added.
			try
			{
				System.Drawing.Bitmap o = IO.LoadBitmap(path);
				// DoEvents between the slow steps keeps the UI responsive while thumbnails are
				// built.
				Application.DoEvents();

				Size size = Geometry.FitSize(o.Size, new Size(THUMBNAIL_SIZE, THUMBNAIL_SIZE));
				Bitmap thumbnail = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				Graphics g = Graphics.FromImage(thumbnail);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
				g.DrawImage(
					o, 
					Geometry.FitSizeCenteredIn(o.Size, new Rectangle(0, 0, size.Width, size.Height)));
				g.Dispose();
				Application.DoEvents();

				o.Dispose();

				// remove the old thumbnail, if there's a duplicate
				Bitmap prev = (Bitmap)mFiles[path];
				// A re-added path drops its old thumbnail and moves to the end of the order. Only
				// new paths count against AlbumManager.MAX_IMAGES; once that is reached, the new
				// thumbnail is discarded.
				if (prev != null)
				{
					mOrderedFiles.Remove(path);
					prev.Dispose();
				}
				else
				{
					if (mFiles.Count >= AlbumManager.MAX_IMAGES)
					{
						thumbnail.Dispose();
						return;
					}
				}
				
				mOrderedFiles.Add(path);
				mFiles[path] = thumbnail;
				// The scroll area is at least the control's height and tall enough for every row.
				AutoScrollMinSize = new Size(Width - SystemInformation.VerticalScrollBarWidth, Math.Max(Height, Rows * (THUMBNAIL_SIZE + 2 * GAP)));
				Invalidate();
				Application.DoEvents();
			}
			catch
			{
			}
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			int x = 0;
			int y = GAP;
			
			// Offsetting by the scroll position makes the layout coordinates below scroll with the
			// content.
			pe.Graphics.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);
			
			foreach (string path in mOrderedFiles)
			{
				Bitmap thumb = (Bitmap)mFiles[path];
				x += GAP;
				// Each thumbnail is centred within its 64-pixel cell.
				pe.Graphics.DrawImageUnscaled(
					thumb, 
					x + (THUMBNAIL_SIZE - thumb.Width) / 2, 
					y + (THUMBNAIL_SIZE - thumb.Height) / 2);
				x += THUMBNAIL_SIZE + GAP;
				// Starts a new row when another cell would no longer fit left of the scrollbar.
				if (x >= Width - SystemInformation.VerticalScrollBarWidth - GAP - THUMBNAIL_SIZE)
				{
					x = 0;
					y += THUMBNAIL_SIZE + 2 * GAP;
				}
			}
		}
	}
}
