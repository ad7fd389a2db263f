/*
 * A Windows Forms control that lays out album pictures, or one file, onto paper and shows the same
 * layout scaled down as an on-screen preview. OnPaint and the PrintPage handler both call
 * drawPageIn, which draws one sheet starting at the shared counter nextPrintIndex and returns
 * whether another sheet is needed. The counter is reset to 0 after each preview paint, when a job
 * ends, when the style changes and before a print preview. The chosen PrintStyle fixes a cell size
 * in hundredths of an inch, matching its PrintStyles label (350 x 200 for the 3.5 x 2 inch card).
 * Full Size instead spreads one picture over a PagesWide by PagesTall grid of sheets as a poster.
 */
namespace velvetia.client {
using System;
using System.Drawing;
using System.Windows.Forms;
using bedrock.util;
using velvetia;
using velvetia.util;
using velvetia.protocol;


/// <summary>
/// The control owns one PageSettings, one PrinterSettings and one PrintDocument, and every print
/// path and the preview read their sizes from that PageSettings.
/// </summary>
[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/PrintLayoutControl.cs,v 1.16 2003/05/16 03:26:24 devuser Exp $")]
public class PrintLayoutControl : UserControl {
	/// <summary>
	/// The order must match PrintStyle. SelectedIndex is cast to PrintStyle.
	/// </summary>
	public static string[] PrintStyles = new string[]{
		"Full Size",
		"Index with Captions",
		"Mini Wallet (1.75 x 2.5 inch)",
		"Wallet (2.5 x 3.5 inch)", 
		"VelveTia Card (3.5 x 2 inch)",
		"3 x 5 inch",
		"4 x 6 inch", 
		"4 x 7 inch",
		"4 x 10 inch",
		"5 x 7 inch",
		"8 x 10 inch"
	};

	// result of PrintStyle
	public enum PrintStyle {
		/// <summary>
		/// Value 0, which IsPoster tests for; each member's position must equal its label's index
		/// in PrintStyles.
		/// </summary>
		FullSize,
		IndexWithCaption,
		MiniWallet,
		Wallet,
		/// <summary>
		/// Matches the "VelveTia Card (3.5 x 2 inch)" entry in PrintStyles.
		/// </summary>
		BusinessCard,
		photo3x5,
		photo4x6,
		photo4x7,
		photo4x10,
		photo5x7,
		photo8x10
	}
		
	/// <summary>
	/// File printed when no album is set; the grid path then uses the single selection {0}.
	/// </summary>
	private string mPath;
	/// <summary>
	/// When set, Selections are indices into this album's files and pictures come from it.
	/// </summary>
	private AlbumElement mAlbum;
	
	/// <summary>
	/// Index into PrintStyles, cast to PrintStyle in drawPageIn; a value with no matching case
	/// reaches the default branch and nothing is drawn.
	/// </summary>
	private int mSelectedIndex = 0;
	private bool mPrintingGallery = true;
	private int mPagesWide = 1;
	private int mPagesTall = 1;
	/// <summary>
	/// An empty array is replaced in drawPageIn by the indices of the album's files.
	/// </summary>
	private int[] mSelections = new int[0];
	/// <summary>
	/// True crops the picture to fill its cell; false fits the whole picture inside it.
	/// </summary>
	private bool mZoomTrim = true;
	/// <summary>
	/// Draws corner ticks around grid cells, or an outline around a printed poster.
	/// </summary>
	private bool mCutLine = true;

	/// <summary>
	/// Required designer variable.
	/// </summary>
	private System.ComponentModel.Container components = null;

	/// <summary>
	/// Picture being drawn; for a poster it is loaded on the first sheet and reused for the later
	/// ones.
	/// </summary>
	Bitmap bm = null;

	/// <summary>
	/// Create and Initialize our control for printing
	/// </summary>
	public PrintLayoutControl() {
		// This call is required by the Windows.Forms Designer.
		InitializeComponent();
		// Add our PrintPage event handler
		mPrintDocument.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument_PrintPage);	
		// Set our default margins
		mPageSettings.Margins.Left = 
		mPageSettings.Margins.Right = 
		mPageSettings.Margins.Top = 
		mPageSettings.Margins.Bottom = 25;
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if(components != null )
				components.Dispose();
		}
		base.Dispose( disposing );
	}


	//------------------------------------------------------------
	#region Properties

	public int SelectedIndex {
		get { return mSelectedIndex; }
		set {
			mSelectedIndex = value;
			// Restarts at the first picture, because sheet breaks differ from one style to
			// another.
			nextPrintIndex = 0;
			Invalidate();
		}
	}
    
	public bool IsPrintingGallery {
		get { return mPrintingGallery; }
	}
    
	public int PagesWide {
		get { return mPagesWide; }
		set {
			mPagesWide = value;
			Invalidate();
		}
	}

	public int PagesTall {
		get { return mPagesTall; }
		set {
			mPagesTall = value;
			Invalidate();
		}
	}

	/// <summary>
	/// Full Size is the only style printed as a multi-sheet poster.
	/// </summary>
	private bool IsPoster {
		get { return mSelectedIndex == (int)PrintStyle.FullSize; }
	}

	public string Path {
		get { return mPath; }
		set {
			mPath = value;
			// A path means a single picture, so the gallery flag is cleared.
			mPrintingGallery = false;
			Invalidate();
		}
	}

	public int[] Selections {
		get { return mSelections; }
		set {
			mSelections = value;
			// Null counts as a gallery; otherwise more than one index does, so {4} gives false and
			// {1, 2} gives true.
			if (value == null) mPrintingGallery = true;
			else mPrintingGallery = mSelections.Length > 1;
		}
	}

	/// <summary>
	/// Setters below repaint so the preview follows each change.
	/// </summary>
	public bool zoomTrim {
		get { return mZoomTrim; }
		
		set {
			mZoomTrim = value;
			Invalidate();
		}
	}

	public bool CutLine {
		get { return mCutLine; }
		
		set {
			mCutLine = value;
			Invalidate();
		}
	}


	public AlbumElement Album {
		get { return mAlbum; }
		set { mAlbum = value; }
	}
	#endregion //  Properties
	
	/// <summary>
	/// The device context is released in finally even if MarginInfo throws, since g cannot be drawn
	/// on while the handle is held.
	/// </summary>
	private MarginInfo GetMargins(Graphics g) {
		IntPtr ptr = g.GetHdc();
		MarginInfo mi;
		try {
			mi = new MarginInfo(ptr.ToInt32());
		}
		finally {
			g.ReleaseHdc(ptr);
		}
		return mi;
	}

	/// <summary>
	/// Returns whether or not to print the next page based on the instances counter.
	/// </summary>
	private bool drawPageIn(bool printing, Graphics g, RectangleF rect) {
		SizeF gridPoint = new SizeF();
		bool bScaleAndZoom = true;
		SizeF pageSize;

		// The grid path restores this state before each of its returns.
		System.Drawing.Drawing2D.GraphicsState oldGs = g.Save();
		if (printing) {
			//subtract out the blank margin of the printer
			MarginInfo mi = GetMargins(g);
			// Moves the origin back by the margin values read from the printer's device, so later
			// coordinates count from the paper edge as in the preview.
			g.TranslateTransform(-mi.Left, -mi.Top);

			if (IsPoster) {
					
				// Poster drawing starts at the page margins set in page setup.
				g.TranslateTransform(mPageSettings.Margins.Left, mPageSettings.Margins.Top);
				
				// The rectangle grows to the whole poster; with an 850-wide sheet, margins of 25
				// and PagesWide 2, width becomes (850-50)*2 = 1600.
				rect.Width -= mPageSettings.Margins.Left+mPageSettings.Margins.Right;
				rect.Width *= PagesWide;
				rect.Height -= mPageSettings.Margins.Top+mPageSettings.Margins.Bottom;
				rect.Height *= PagesTall;
					
				pageSize = new SizeF(rect.Width, rect.Height);
				System.Drawing.Drawing2D.GraphicsState origGs;

				// first index print - calculations
				//
				if (nextPrintIndex == 0) {
					// Set only on the first sheet; later calls read it to know when the poster is
					// done.
					numberOfPosterPages = PagesWide*PagesTall;
					// load the poster image in memory
					if (printing) bm = 
						(mAlbum != null) ?
							IO.LoadBitmap(mAlbum.ImagePath(Selections[nextPrintIndex])) :
							IO.LoadBitmap(mPath);
					else bm = (mAlbum != null) ?
							mAlbum.IconImage(Selections[nextPrintIndex]) :
							IO.LoadBitmap(mPath);
				}

				// With PagesWide 3, sheet 4 is row 1, column 1.
				int row = nextPrintIndex/PagesWide;
				int column = nextPrintIndex%PagesWide;

				origGs = g.Save();

				// One sheet's printable area; shifting by column and row widths brings that
				// sheet's slice of the poster under the paper, e.g. column 1 shifts left by 800.
				SizeF pageBounds = new SizeF(
					mPageSettings.Bounds.Width-(mPageSettings.Margins.Left+mPageSettings.Margins.Right),
					mPageSettings.Bounds.Height-(mPageSettings.Margins.Top+mPageSettings.Margins.Bottom));

				g.TranslateTransform(
					-column*pageBounds.Width,
					-row*pageBounds.Height);
				
				// The outline lies on the poster's outer edges, so it shows only on sheets
				// touching them.
				if (mCutLine) g.DrawRectangle(Pens.Black, 0, 0, pageSize.Width,  pageSize.Height);
						
				// Rotation is needed only when panel and picture orientations differ; a square
				// picture is never rotated.
				bool panelVertical = pageSize.Height >= pageSize.Width;
				bool bmVertical = bm.Height >= bm.Width;
				bool bSpin90 = (panelVertical != bmVertical) && 
					(bm.Height != bm.Width);
					
				if (mZoomTrim && bScaleAndZoom) { 

					// The result is used as the source rectangle, so part of bm is drawn over the
					// whole area.
					Rectangle sourceRect = Geometry.ZoomSizeCenteredIn(bm.Size, 
						new Rectangle(0, 0, (int)pageSize.Width,  (int)pageSize.Height));
					if (bSpin90) {

						System.Drawing.Drawing2D.GraphicsState saveGs = g.Save();
						// Shifting to the right edge and turning 90 degrees clockwise makes a
						// rectangle with swapped sides cover the panel.
						g.TranslateTransform(pageSize.Width,  0);
						g.RotateTransform(90);
						sourceRect = Geometry.ZoomSizeCenteredIn(bm.Size, 
							new Rectangle(0, 0, (int)pageSize.Height, (int)pageSize.Width));
						
						g.DrawImage(bm, new Rectangle(0, 0, (int)pageSize.Height, (int)pageSize.Width), sourceRect, GraphicsUnit.Pixel);

						g.Restore(saveGs);
					}
					else	
						g.DrawImage(bm, new Rectangle(0, 0, (int)pageSize.Width,  (int)pageSize.Height), sourceRect, GraphicsUnit.Pixel);		

				}	
				else {

					if (bSpin90) {

						System.Drawing.Drawing2D.GraphicsState saveGs = g.Save();
						g.TranslateTransform(pageSize.Width,  0);
						g.RotateTransform(90);
							
						// Here the result is the destination rectangle, so the whole picture is
						// drawn inside the rotated panel.
						g.DrawImage(bm, Geometry.FitFillSizeCenteredIn(bm.Size,
							new Rectangle(0, 0, (int)pageSize.Height, (int)pageSize.Width)));

						g.Restore(saveGs);
					}
					else	
						g.DrawImage(bm, Geometry.FitFillSizeCenteredIn(bm.Size,
							new Rectangle(0, 0, (int)pageSize.Width,  (int)pageSize.Height)));
				}

				g.Restore(origGs);
				nextPrintIndex++;
						
				// With a 2 x 2 poster the fourth sheet leaves the counter at 4 and returns false;
				// the counter is reset by the PrintPage handler.
				return nextPrintIndex < numberOfPosterPages;
					
			}

		}
		else if (mAlbum != null) {
			// No Selections, or empty ones, means every complete, non-hidden file. It is filled with
			// the indices of those files.
			if (Selections == null || Selections.Length == 0) {
				// First pass counts complete, non-hidden files to size the array.
				int size = 0;
				foreach(FileElement fe in mAlbum.FilesArray) 
					if (fe.IsComplete && !fe.Hidden) size++;
				int[] selections = new int[size];

				size = 0;
				// Second pass stores the index of each available file.
				for (int i = 0; i < mAlbum.FileCount; i++)
					if (mAlbum.GetFileAtIndex(i).Available) selections[size++] = i;

				Selections = selections;
			}
		}
		else
			Selections = new int[]{0};
		
		// Pen one device pixel thick, with the width given in page units.
		Pen pen = new Pen(Brushes.Gray, 1/g.DpiY);
		// margin is the gap between cells; caption is the space under each row.
		float margin = 10;
		float caption = 20;
		// Sizes are in hundredths of an inch, width by height, as the labels give them.
		switch ((PrintStyle)mSelectedIndex) {
			case PrintStyle.FullSize:
				// Full Size fills the area inside the margins; in the preview rect is the whole
				// poster.
				pageSize = new SizeF(rect.Width-(mPageSettings.Margins.Left+mPageSettings.Margins.Right), rect.Height-(mPageSettings.Margins.Top+mPageSettings.Margins.Bottom));
				break;
			case PrintStyle.IndexWithCaption:
				// Index thumbnails are 115 square, always fitted rather than cropped, with room
				// for a two-line caption.
				pageSize = new SizeF(115, 115);
				bScaleAndZoom = false;
				caption = 50;
				break;
			case PrintStyle.MiniWallet:
				pageSize = new SizeF(175, 250);
				break;
			case PrintStyle.Wallet:
				pageSize = new SizeF(250, 350);
				break;
			case PrintStyle.BusinessCard:
				pageSize = new SizeF(350, 200);
				break;
			case PrintStyle.photo3x5:
				pageSize = new SizeF(300, 500);
				break;
			case PrintStyle.photo4x6:
				pageSize = new SizeF(600, 400);
				break;
			case PrintStyle.photo4x7:
				pageSize = new SizeF(700, 400);
				break;
			case PrintStyle.photo4x10:
				pageSize = new SizeF(400, 1000);
				// 4 x 10 cells are placed with no gap.
				margin = 0;
				break;
			case PrintStyle.photo5x7:
				pageSize = new SizeF(700, 500);
				break;
			case PrintStyle.photo8x10:
				pageSize = new SizeF(800, 1000);
				break;
			default:
				// Unknown style: the counter is reset and no sheet is requested.
				nextPrintIndex = 0;
				return false; // Make sure to never print
		}
		// x and y start at the margins for measuring the grid below.
		float x = mPageSettings.Margins.Left;
		float y = mPageSettings.Margins.Top;
		float startX = x;
		float startY = y;

		// The header and footer drawn here are why maxHeight loses 36 below.
		if (mSelectedIndex == (int)PrintStyle.IndexWithCaption && mAlbum != null) {
			// The owner's name comes from UsersManager; header sits at the top margin, footer just
			// above the bottom one.
			PresenceStatus os = MainWindow.UsersManager[mAlbum.Owner];
			g.DrawString("VelveTia Album \"" + mAlbum.AlbumName + "\" is owned by " + os.FirstName + " " + os.LastName + ", VelveTia user name: " + mAlbum.Owner, new Font("Arial Bold", 8), Brushes.Black, new RectangleF(x, y, mPageSettings.Bounds.Width, 12), StringFormat.GenericTypographic);
			g.DrawString("Get VelveTia to Share Pictures. http://www.photoshare.example", new Font("Arial Bold", 8), Brushes.Black, new RectangleF(x, mPageSettings.Bounds.Height-mPageSettings.Margins.Bottom-12, mPageSettings.Bounds.Width, 12), StringFormat.GenericTypographic);
		}

		// Printable area of one sheet; the preview poster measures against the whole rect instead.
		float maxWidth = mPageSettings.Bounds.Width-(mPageSettings.Margins.Left+mPageSettings.Margins.Right);
		float maxHeight = mPageSettings.Bounds.Height-(mPageSettings.Margins.Top+mPageSettings.Margins.Bottom);
		if (IsPoster) {
			maxWidth = rect.Width;
			maxHeight = rect.Height;
		}
		if (mSelectedIndex == (int)PrintStyle.IndexWithCaption) maxHeight -= 36;

		
		// figure out how much space everything takes
		gridPoint = new SizeF(pageSize.Width, pageSize.Height);
		// Each row adds cell height plus caption until the total passes maxHeight, then one row is
		// taken back: 350-high cells with maxHeight 1050 go 350, 720, 1090, ending at 720.
		while (gridPoint.Height <= maxHeight) {

			// increment our horizontal distance
			x += pageSize.Width+margin;
			if (x <= maxWidth) {

				// may the permanant size set our bounds?
				gridPoint.Width = Math.Max(gridPoint.Width, x-margin);

			} 

			else {
				
				// increment our vertical distance
				x = mPageSettings.Margins.Left;
				gridPoint.Height += pageSize.Height+caption;

				// remove extra margin
				gridPoint.Width -= margin;
			}
		}
		gridPoint.Width -= margin;
		gridPoint.Height -= (pageSize.Height+caption);

		// recompute start
		startX = (mPageSettings.Bounds.Width-gridPoint.Width)/2;
		startY = (mPageSettings.Bounds.Height-gridPoint.Height)/2;
		if (IsPoster) {
			startX = (rect.Width-gridPoint.Width)/2;
			startY = (rect.Height-gridPoint.Height)/2;
		}
		x = startX;
		y = startY;
		
		// Draws selections from the counter onward until the sheet is full or all are drawn.
		while (nextPrintIndex < Selections.Length) {
			// The file entry supplies the caption text used for index prints.
			FileElement fe = (mAlbum != null) ?
				mAlbum.FilesArray[Selections[nextPrintIndex]] as FileElement :
				MainWindow.AlbumManager.FileElementAtPath(mPath);
			// The preview and index prints use icon images; other printed styles load the full
			// picture file.
			if (!printing || mSelectedIndex == (int)PrintStyle.IndexWithCaption) bm = (mAlbum != null) ?
													   mAlbum.IconImage(Selections[nextPrintIndex]) :
													   IO.LoadBitmap(mPath);
			else bm = (mAlbum != null) ?
						IO.LoadBitmap(mAlbum.ImagePath(Selections[nextPrintIndex])) :
						IO.LoadBitmap(mPath);
			
			// A poster cell covers the whole measured grid; any other cell is one pageSize.
			Rectangle bitmapLocation = new Rectangle((int)x, (int)y, (int)(IsPoster?gridPoint.Width:pageSize.Width), 
				(int)(IsPoster?gridPoint.Height:pageSize.Height));

			if (mSelectedIndex == (int)PrintStyle.IndexWithCaption) {
				// Falls back to the file name when there is no caption.
				string s = (fe.Caption == null) ? fe.Filename : fe.Caption;
				g.DrawString(s, new Font("Tahoma", 7), Brushes.Gray, new RectangleF(x, y+bitmapLocation.Height, bitmapLocation.Width, caption), StringFormat.GenericTypographic);
				g.DrawRectangle(pen, x, y, pageSize.Width, pageSize.Height);
				g.DrawImage(bm, Geometry.FitFillSizeCenteredIn(bm.Size, bitmapLocation));
			}
			else {

				// Eight short ticks, 4 to 10 units outside each corner, mark where to cut without
				// touching the picture.
				if (mCutLine && !IsPoster) {
					g.DrawLine(pen, new PointF(x-10, y), new PointF(x-4, y));	
					g.DrawLine(pen, new PointF(x, y-10), new PointF(x, y-4));	
					
					g.DrawLine(pen, new PointF(x+pageSize.Width, y-10), new PointF(x+pageSize.Width, y-4));	
					g.DrawLine(pen, new PointF(x+pageSize.Width+4, y), new PointF(x+pageSize.Width+10, y));	
					
					g.DrawLine(pen, new PointF(x-10, y+pageSize.Height), new PointF(x-4, y+pageSize.Height));	
					g.DrawLine(pen, new PointF(x, y+pageSize.Height+10), new PointF(x, y+pageSize.Height+4));	

					g.DrawLine(pen, new PointF(x+pageSize.Width+10, y+pageSize.Height), new PointF(x+pageSize.Width+4, y+pageSize.Height));	
					g.DrawLine(pen, new PointF(x+pageSize.Width, y+pageSize.Height+10), new PointF(x+pageSize.Width, y+pageSize.Height+4));	
				}
				
				bool panelVertical = pageSize.Height >= pageSize.Width;
				bool bmVertical = bm.Height >= bm.Width;
				bool bSpin90 = (panelVertical != bmVertical) && 
					(bm.Height != bm.Width);

				if (mZoomTrim && bScaleAndZoom) { 

					Rectangle sourceRect = Geometry.ZoomSizeCenteredIn(bm.Size, 
						bitmapLocation);
					if (bSpin90) {

						System.Drawing.Drawing2D.GraphicsState saveGs = g.Save();
						// Shifts to the cell's right edge before turning, so the rotated drawing
						// lands inside the cell.
						g.TranslateTransform(x+bitmapLocation.Width,  y);
						g.RotateTransform(90);
						sourceRect = Geometry.ZoomSizeCenteredIn(bm.Size, 
							new Rectangle(0, 0, bitmapLocation.Height,  bitmapLocation.Width));
						
						g.DrawImage(bm, new Rectangle(0, 0, bitmapLocation.Height,  bitmapLocation.Width), sourceRect, GraphicsUnit.Pixel);

						g.Restore(saveGs);
					}
					else	
						g.DrawImage(bm, bitmapLocation, sourceRect, GraphicsUnit.Pixel);		

				}	
				else {

					if (bSpin90) {

						System.Drawing.Drawing2D.GraphicsState saveGs = g.Save();
						g.TranslateTransform(x+bitmapLocation.Width,  y);
						g.RotateTransform(90);
							
						g.DrawImage(bm, Geometry.FitFillSizeCenteredIn(bm.Size,
							new Rectangle(0, 0, bitmapLocation.Height, bitmapLocation.Width)));

						g.Restore(saveGs);
					}
					else	
						g.DrawImage(bm, Geometry.FitFillSizeCenteredIn(bm.Size,
							bitmapLocation));
				}

				
			}


			// A full-size file loaded for this picture is let go once drawn; icons stay with their files.
			if ((printing && mSelectedIndex != 1) || mAlbum == null) bm.Dispose();

			// go to the next horizontal posistion
			x+=pageSize.Width+margin;

			// might we have to move to the next row
			if (x+pageSize.Width > rect.Width - mPageSettings.Margins.Right) {
				// The next cell would cross the right margin, so the next row starts at startX.
				x = startX;
				y += pageSize.Height+caption;
			}
			
			// might we have to move to the next page
			if (y+pageSize.Height > rect.Height - mPageSettings.Margins.Bottom) {
				// The sheet is full: the counter moves past the drawn picture and true asks for
				// another sheet if selections remain.
				nextPrintIndex++;
				pen.Dispose();

				g.Restore(oldGs);
				return nextPrintIndex < Selections.Length;
			}
			
			// next image
			nextPrintIndex++;
		}
			
		// Every selection was drawn, so the next call starts over.
		nextPrintIndex = 0;
		pen.Dispose();
		
		g.Restore(oldGs);
		return false;
	}

	/// <summary>
	/// Preview: draws the first sheet, or the whole poster, scaled into the control.
	/// </summary>
	protected override void OnPaint(PaintEventArgs e) {
		System.Drawing.Drawing2D.GraphicsState oldGs = e.Graphics.Save();

		float width  = mPageSettings.Bounds.Width;
		float height = mPageSettings.Bounds.Height;
		float pageWidth  = 0;
		float pageHeight = 0;
		
		// A poster is sized as all sheets' printable areas plus one set of margins: (850-50)*2+50
		// = 1650 wide for 2 sheets.
		if (IsPoster) {
			
			float widthExtra  = mPageSettings.Margins.Left+mPageSettings.Margins.Right;
			float heightExtra = mPageSettings.Margins.Top+mPageSettings.Margins.Bottom;

			width  -= widthExtra;
			pageWidth  = width;
			width  *= PagesWide;
			width  += widthExtra;
			height -= heightExtra;
			pageHeight = height;
			height *= PagesTall;
			height += heightExtra;
		}

		// Fitting into the control gives the drawn size; one scale taken from the height is used
		// for both axes.
		Rectangle dst = Geometry.FitSizeCenteredIn(
			new Size((int)width, (int)height),
			new Rectangle(0, 0, Width, Height));
		
		float scale = ((float)(dst.Height))/((float)height);
		e.Graphics.TranslateTransform(dst.X, dst.Y);
		e.Graphics.ScaleTransform(scale, scale);
		
		// One unit is taken off so the outline stays inside the scaled page.
		e.Graphics.FillRectangle(Brushes.White, 0, 0, (width-1), (height-1));
		e.Graphics.DrawRectangle(Pens.Black, 0, 0, (width-1), (height-1));

		// Called once without printing, so only the first sheet is shown; its return value is not
		// needed.
		drawPageIn(false, e.Graphics, new RectangleF(0, 0, width, height));

		
		// Light blue seams show where the poster splits into sheets.
		if (IsPoster) {

			// margins
			e.Graphics.TranslateTransform(mPageSettings.Margins.Left, mPageSettings.Margins.Top);

			// draw vertical lines
			for (int i = 1; i < PagesWide; i++)
				e.Graphics.DrawLine(Pens.LightBlue, new PointF(pageWidth*i, 0), new PointF(pageWidth*i, pageHeight*PagesTall));

			// draw horizontal lines
			for (int i = 1; i < PagesTall; i++)
				e.Graphics.DrawLine(Pens.LightBlue, new PointF(0, pageHeight*i), new PointF(pageWidth*PagesWide, pageHeight*i));
			
		}

		// The rest of the painting runs with the control's own transform.
		e.Graphics.Restore(oldGs);
	
		// Reset Count
		nextPrintIndex = 0;

	}

	/// <summary>
	/// Repaints so the preview keeps fitting the resized control.
	/// </summary>
	private void PrintLayoutControl_Resize(object sender, System.EventArgs e) {
		Invalidate();
	}


	/// <summary>
	/// Sheet count of the current poster job.
	/// </summary>
	private int numberOfPosterPages = 0;
	/// <summary>
	/// Shared by preview and printing; each drawPageIn call continues from it.
	/// </summary>
	private int nextPrintIndex = 0;
	#region PrintDocument

	/// <summary>
	/// DefaultPageSettings is set from mPageSettings before each print or preview.
	/// </summary>
	private System.Drawing.Printing.PrintDocument mPrintDocument= new System.Drawing.Printing.PrintDocument();
	private System.Drawing.Printing.PageSettings mPageSettings = new System.Drawing.Printing.PageSettings();
	private System.Drawing.Printing.PrinterSettings mPrinterSettings  = new System.Drawing.Printing.PrinterSettings();

	/// <summary>
	/// Prints all the shares to the printer
	/// </summary>
	private void printDocument_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e) {
		// Each printed sheet is one drawPageIn call; HasMorePages makes the framework call again
		// for the next.
		System.Drawing.Drawing2D.GraphicsState oldGs = e.Graphics.Save();
		float width  = mPageSettings.Bounds.Width;
		float height = mPageSettings.Bounds.Height;
		e.HasMorePages = drawPageIn(true, e.Graphics, new RectangleF(0, 0, width, height));

		// Resets the counter so a following job starts at the first picture.
		if (!e.HasMorePages) nextPrintIndex = 0;
		
		e.Graphics.Restore(oldGs);
	}
	#endregion
	#region Button Events
	/// <summary>
	/// Trigger to show Print Dialog
	/// </summary>
	public void print_Click(object sender, System.EventArgs e) {
		// Set the mPrintDocument's page settings
		mPrintDocument.DefaultPageSettings = mPageSettings;
		// Display the Print Dialog
		PrintDialog pd = new PrintDialog();
		// Printing starts only when the dialog is confirmed.
		pd.Document = mPrintDocument;
		if (pd.ShowDialog() == DialogResult.OK) mPrintDocument.Print();
	}

	/// <summary>
	/// Trigger to show Print Preview Dialog
	/// </summary>
	public void printPreviewMenuItem_Click(object sender, System.EventArgs e) {
		// Reset count
		nextPrintIndex = 0;
		// Set the mPrintDocument's page settings
		mPrintDocument.DefaultPageSettings = mPageSettings;
		// Display the Print Preview Dialog
		PrintPreviewDialog ppd = new PrintPreviewDialog();
		// The preview renders every sheet through the same PrintPage handler.
		ppd.Document = mPrintDocument;
		ppd.ShowDialog();
	}

	/// <summary>
	/// Trigger to show Page Setup Dialog
	/// </summary>
	public void printPageSetupMenuItem_Click(object sender, System.EventArgs e) {
		// Display the Page Setup Dialog, modification of page settings done by reference
		PageSetupDialog psd = new PageSetupDialog();
		// The dialog edits mPageSettings in place, so layout and printing see the new paper and
		// margins.
		psd.PageSettings = mPageSettings;
		psd.PrinterSettings = mPrinterSettings;
		
		psd.AllowMargins = true;
		psd.AllowOrientation = true;
		psd.AllowPaper = true;
		psd.ShowDialog();

		// if user changes
		Invalidate();
	}
	#endregion
    
	#region Component Designer generated code
	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent() {
			this.Name = "PrintLayoutControl";
			this.Size = new System.Drawing.Size(216, 224);
			this.Resize += new System.EventHandler(this.PrintLayoutControl_Resize);

	}
	#endregion
}}
