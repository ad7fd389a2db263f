using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using bedrock.util;
using velvetia.util;

namespace velvetia.client {
	/// <summary>
	/// A powerful image viewer for displaying pictures.  Used by PictureWindow.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/PictureView.cs,v 1.15 2003/05/17 01:22:53 devuser Exp $")]
	public class PictureView : UserControl {
		GroupBox progressBox;
		ProgressBar progressBar;

		// Event delegate allows us to repeat last picture modification
		public delegate void GenericEvent(object sender, EventArgs e);
		public GenericEvent LastPictureMenu;
		public EventHandler CanCropPicture_Changed; // Fires to say whether we can crop.
		
		// Private properties
		Bitmap mImage;
		private bool mBestFit = true;
		private float mZoom = 1.0f;
		private ContextMenu mContextMenu;
		string mPath;
		
		private Rectangle mImageRect = Rectangle.Empty;
		private Rectangle mSelectionRect = Rectangle.Empty;
		Point mDown = Point.Empty;
		bool mDraggingSelection = false;
		bool mDragScrolling = false;
		Point mDraggingOffset = Point.Empty;
		private bool mAllowSelection = true;

		PrintDocument mPrintDocument = new PrintDocument();
		PageSettings mPageSettings = new PageSettings();
		PrinterSettings mPrinterSettings = new PrinterSettings();
		
		private System.ComponentModel.Container components = null;
		
		#region Constructors
		public PictureView() {
			// Do Windows Component Inits
			InitializeComponent();
			
			// Update Double Buffering and Style Options
			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.Opaque, true);
			this.AutoScroll = true;
			
			// Setup Print Document
			mPrintDocument.PrintPage += new PrintPageEventHandler(this.printDocument_PrintPage);

			// Setup Import Progress Dialog
			this.progressBox = new GroupBox();
			this.progressBox.Size = new System.Drawing.Size(200, 32);
			progressBar = new ProgressBar();
			progressBar.Dock = DockStyle.Fill;
			this.progressBox.Controls.Add(progressBar);
			
		}

		// Dispose of components when we're done.
		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion


		#region Properties
		public string ImagePath {
			get { return mPath; }
			set {
				mPath = value;
				// A selection made on the previous picture does not apply to the new one.
				SelectionRect = Rectangle.Empty;
				// A null path clears the image, which also disposes the current bitmap.
				if (value != null)
					Image = IO.LoadBitmap(value);
				else
					Image = null;
			}
		}
		
		[Category("Control")]
		[Description("Context Menu for Picture View")]
		[DefaultValue(16)]
		public override ContextMenu ContextMenu {
			get { return mContextMenu; }
			set { mContextMenu = value; }
		}

		[Category("Appearance")]
		[Description("Allow the rubylith selection of a portion of the picture?")]
		[DefaultValue(true)]
		public bool AllowSelection {
			get { return mAllowSelection; }
			set {
				mAllowSelection = value;
				if (!value)
					Cursor = Cursors.Arrow;
				else
					Cursor = Cursors.Cross;
				}
		}
		
		// Controls displaying the image as Best Fit.
		[Category("Appearance")]
		[Description("Should we Shrink the image to find in the bounds?")]
		[DefaultValue(true)]
		public bool BestFit {
			get { return mBestFit; }
			set {
				// Best fit never needs scrollbars. Turning it off enables scrolling for zoomed
				// images.
				AutoScroll = !value;
				mBestFit = value;
				Invalidate();
			}
		}

		// Sets the amount of zoom applied to the image
		[Category("Appearance")]
		[Description("The amount to Zoom an image")]
		[DefaultValue(1.0)]
		public float Zoom {
			get { return mZoom; }
			set {
			    mZoom = value;
				Invalidate();
			}
		}
		
		// Sets the bitmap containing the image.
		[Category("Appearance")]
		[Description("The image to display.")]
		[DefaultValue(9)]
		public System.Drawing.Bitmap Image {
			get { return mImage; }
			set {
				// The previous bitmap is disposed on replacement, so no caller may keep using the
				// old instance. Crop and the filters rely on this when they assign a new bitmap.
				if(mImage != null) mImage.Dispose();
				mImage = value;
				Invalidate();
			}
		}
		#endregion
		
		
		#region InitializeComponent
		private void InitializeComponent() {
			BackColor = System.Drawing.SystemColors.ControlLight;
			Cursor = Cursors.Cross;
			Name = "PictureView";
			Size = new System.Drawing.Size(320, 240);
			MouseUp += new MouseEventHandler(PictureView_MouseUp);
			KeyDown += new KeyEventHandler(PictureView_KeyDown);
			MouseMove += new MouseEventHandler(PictureView_MouseMove);
			MouseDown += new MouseEventHandler(PictureView_MouseDown);
		}
		#endregion
		#region Private Utilities

		// Show and hide Import Progress Bar
		void ShowProgressBar(string title) {
			// Centres the box in the control's current client size. Recomputed on every show, so a
			// resized window still gets it centred.
			this.progressBox.Location = new Point((this.Width - progressBox.Size.Width) / 2,
				(this.Height - progressBox.Size.Height) / 2);
			this.progressBox.Text = title;
			this.Controls.Add(this.progressBox);
			// Filters run on the UI thread. Pumping messages once here lets the box paint before
			// the long call blocks the loop.
			Application.DoEvents();
		}
		void HideProgressBar() {
			this.Controls.Remove(this.progressBox);
		}

		void UpdateProgressBar(float percent) {
			// Expects percent as a fraction from 0 to 1. For example, 0.25 with a Maximum of 100
			// gives 25. ProgressBar.Value throws if the result falls outside Minimum to Maximum.
			this.progressBar.Value = (int) (percent * this.progressBar.Maximum);
		}

		//	Invalidates the Image Rectangle, forcing it to recompute it's placement
		private void ComputeLayout() {
			// Shrink the image to fit in bounds (Best Fit)
			if (Image != null)
				if (BestFit)
				{
					// Best fit: the image is scaled to sit centred inside the whole control.
					ImageRect = Geometry.FitSizeCenteredIn(mImage.Size,
						new Rectangle(0, 0, Width, Height));

					// Keeps mZoom in step with the fitted size so the screen/picture conversions
					// stay right. For example, an 800-wide image fitted into 400 pixels gives a
					// zoom of 0.5.
					mZoom = (float)ImageRect.Width / Image.Width;
					AutoScrollMinSize = Size.Empty;
	            }
				else
				{
					// The scaled size also becomes the scroll extent, so the scrollbars cover the
					// whole zoomed image.
					mImageRect.Size = AutoScrollMinSize =
						Geometry.MultiplySize(Image.Size, Zoom);

                    // Wider than the view: follow the scroll offset, which is zero or negative.
                    // Narrower: centre it. For example, a 200-wide image in a 320-wide view starts
                    // at X = 60.
                    mImageRect.X = AutoScrollMinSize.Width > Width ?
						AutoScrollPosition.X :
						(Width - AutoScrollMinSize.Width) / 2;

                    mImageRect.Y = AutoScrollMinSize.Height > Height ?
						AutoScrollPosition.Y :
						(Height - AutoScrollMinSize.Height) / 2;
                }
            else
				mImageRect = Rectangle.Empty;
		}
		
		protected override void OnPaint(PaintEventArgs e) {
			// Layout is recomputed on every paint, so ImageRect is only current after a paint has
			// run.
			ComputeLayout();
			Rectangle visibleArea = new Rectangle (Point.Empty, Size);
			// The control is Opaque, so every visible pixel must be painted here. The union also
			// covers any image area beyond the view.
			Rectangle background =
				Geometry.UnionRect (visibleArea, ImageRect);

			using (Brush backBrush =
				new LinearGradientBrush (background, Color.LightGray,
				Color.DimGray, LinearGradientMode.ForwardDiagonal))
				e.Graphics.FillRectangle (backBrush, background);

			if (mImage != null)
				e.Graphics.DrawImage (Image, ImageRect);

			if (!mSelectionRect.IsEmpty) {
				Rectangle modelSelRect =
					PictureToScreenRect (mSelectionRect);
				// Both rectangles go in one path under the default alternate fill mode, so the
				// overlap is left unfilled. Only the image outside the selection gets the
				// translucent red tint.
				GraphicsPath rgn = new GraphicsPath();
				rgn.AddRectangle (ImageRect);
				rgn.AddRectangle (modelSelRect);
				e.Graphics.FillPath (RubylithBrush, rgn);
				rgn.Dispose();
				e.Graphics.DrawRectangle (Pens.White,
					Rectangle.Inflate (modelSelRect, 1, 1));
			}
		}

		// Copy current Selection to Clipboard
		public void CopyToClipboard() {
			// true keeps the data on the clipboard after the application exits.
			Clipboard.SetDataObject(SelectionBitmap, true);
		}

		// Crop the image to the current selection.
		public void Crop() {
			if (!SelectionRect.IsEmpty) {
				// The selection bitmap is built before assigning it. The Image setter disposes the
				// old bitmap, which the copy is drawn from.
				Image = SelectionBitmap;
				// Goes through the property so CanCropPicture_Changed reports that there is no
				// longer anything to crop.
				SelectionRect = Rectangle.Empty;
				Invalidate();
			}
		}
		
		//	"Selection" bitmap accessor
		public System.Drawing.Bitmap SelectionBitmap {
			get  {
				Bitmap selBitmap;
				if( !SelectionRect.IsEmpty ) {
					// A portion of the image has been selected.
					selBitmap = new Bitmap(SelectionRect.Width, SelectionRect.Height);
					Graphics g = Graphics.FromImage(selBitmap);
					// Drawing at the negated selection origin puts the selection's top-left corner
					// at (0,0) in the new bitmap. For example, a selection at (50,30) draws the
					// image at (-50,-30), pixel for pixel whatever its resolution.
					g.DrawImage(Image, new Rectangle(-SelectionRect.X, -SelectionRect.Y, Image.Width, Image.Height));
					return selBitmap;
				} else
					return Image;
			}
		}
		
		Rectangle ImageRect {
			get { return mImageRect; }
			set { mImageRect = value; }
		}
		
		public Rectangle ScreenToPictureRect (Rectangle rect) {
			// Selection rectangles are kept in picture pixels. Converting undoes the image offset
			// and then the zoom. For example, with ImageRect.X = 10 and zoom 0.5, screen X 110
			// maps to picture X 200.
			return new Rectangle (
				(int) ((rect.X - mImageRect.X) / mZoom),
                (int) ((rect.Y - mImageRect.Y) / mZoom),
                (int) ((rect.Width / mZoom)),
                (int) ((rect.Height / mZoom)));
		}

		public Rectangle PictureToScreenRect (Rectangle rect) {
			return new Rectangle (
				mImageRect.X + (int) (rect.X * mZoom),
                mImageRect.Y + (int) (rect.Y * mZoom),
                (int) (rect.Width * mZoom),
                (int) (rect.Height * mZoom));
		}

		public Point ScreenToPicturePoint (Point p) {
			return new Point (
				(int) ((p.X - mImageRect.X) / mZoom),
				(int) ((p.Y - mImageRect.Y) / mZoom));
		}

		public Point PictureToScreenPoint (Point p) {
			return new Point (
				mImageRect.X + (int) (p.X * mZoom),
				mImageRect.Y + (int) (p.Y * mZoom));
		}

		//	Selection Accessors
		public Rectangle SelectionRect {
			get { return mSelectionRect; }
			set {
				mSelectionRect = value;
				// Any change, including clearing, notifies listeners so crop commands can be
				// enabled or disabled.
				if (CanCropPicture_Changed != null)
					CanCropPicture_Changed(this, new EventArgs());
			}
		}

		public void RepeatLastPictureModification(object sender, EventArgs e) {
			if (LastPictureMenu != null)
				LastPictureMenu(sender, e);
		}

		private static Brush RubylithBrush = new SolidBrush (Color.FromArgb(64, 255, 0, 0));
		
		// Mouse Move Code for Image Selection
		private void PictureView_MouseMove(object sender, MouseEventArgs e) {
			// Dragging with the right button or no image is open.  Don't draw.
			if (e.Button == MouseButtons.Right || Image == null || !mAllowSelection)
				return;
			Point pictureDown = ScreenToPicturePoint(new Point(e.X, e.Y));
			Rectangle picture =
				new Rectangle(0, 0, Image.Size.Width, Image.Size.Height);

			// Mouse in the "selection" region.
			if (mDown != Point.Empty) {
				// Move the selection if we clicked (moved) inside it.
				if (mDraggingSelection) {
					// mDraggingOffset keeps the grab point fixed relative to the selection while
					// it moves.
					int X = pictureDown.X - mDraggingOffset.X;
					int Y = pictureDown.Y - mDraggingOffset.Y;
					// Clamps so the moved selection stays wholly inside the picture. For example,
					// in a 640-wide picture a 100-wide selection is limited to X from 0 to 540.
					X = X < 0 ? 0 :
						X > picture.Width - mSelectionRect.Width ?
						picture.Width - mSelectionRect.Width : X;
					Y = Y < 0 ? 0 :
						Y > picture.Height - mSelectionRect.Height ?
						picture.Height - mSelectionRect.Height : Y;
					
					SelectionRect = new Rectangle (
						X, Y, mSelectionRect.Width, mSelectionRect.Height);
				}
				
				// Mouse outside the picture. Begin dragging the picture.
				else if (mDragScrolling) {
					Cursor = Cursors.Hand;
					// Maps the mouse position across the view to a scroll offset proportional to
					// the zoomed image size. The scrollbar sizes are removed from the usable width
					// and height.
					int scrollx = e.X - (e.X * mImageRect.Size.Width /
						(Width - SystemInformation.VerticalScrollBarWidth));
					int scrolly = e.Y - (e.Y * mImageRect.Size.Height /
						(Height - SystemInformation.HorizontalScrollBarHeight));
					// AutoScrollPosition is set with positive values but reads back negative,
					// hence the negation.
					AutoScrollPosition = new Point(-scrollx, -scrolly);
				}
				
				// Normal case.  Selection Rectangle.
				else {
					Rectangle rect =
						Geometry.RectangleFromPoints(mDown, pictureDown);
					// Trims the rubber-band rectangle to the picture bounds, so the selection
					// never extends past the image.
					rect.Intersect(picture);
					SelectionRect = rect;
				}
				Invalidate();
			} else {
				// Set custom cursors based on where the mouse is in the image.
				Cursor = mSelectionRect.Contains(pictureDown) ?
					Cursors.NoMove2D : picture.Contains(pictureDown) ?
					Cursors.Cross : Cursors.Default;
			}
		}

		// Mouse Down Code for Image Selection: a press in the selection moves it, one off the
		// picture drags the view, any other starts a new selection.
		private void PictureView_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Right || Image == null || !mAllowSelection)
				return;
			Focus();
			mDown = ScreenToPicturePoint(new Point(e.X, e.Y));
			mDraggingSelection = mSelectionRect.Contains(mDown);
			mDragScrolling = !new Rectangle(Point.Empty, Image.Size).Contains(mDown);
			if (mDraggingSelection)
				mDraggingOffset = new Point(mDown.X - mSelectionRect.X, mDown.Y - mSelectionRect.Y);
		}

		// Mouse Up Code for Image Selection.
		private void PictureView_MouseUp(object sender, MouseEventArgs e) {
			if (!mAllowSelection) return;
			Point screenPoint = new Point(e.X, e.Y);

			// The right button shows the menu. The code below still runs for that button.
			if (e.Button == MouseButtons.Right && ContextMenu != null)
				ContextMenu.Show(this, screenPoint);

			// Emit the same rectangle we entered.
			Point pictureUp =
				ScreenToPicturePoint(screenPoint);

			// Releasing at the same picture point as the press is a plain click, which clears any
			// selection.
			if ((pictureUp.X == mDown.X) & (pictureUp.Y == mDown.Y))
				SelectionRect = Rectangle.Empty;

			// Point.Empty marks that no button is held. MouseMove checks this before dragging.
			mDown = Point.Empty;

			mDraggingSelection = false;

			Invalidate();
		}
		#endregion
		#region Menu Events

		// Performs a blur operation on the picture.
		public void blurMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Blur Filter");
			// Recording this handler lets RepeatLastPictureModification run the same filter again.
			// Every filter handler follows this pattern.
			LastPictureMenu = new GenericEvent(this.blurMenuItem_Click);
			// This filter returns a new bitmap, and assigning it disposes the old one and
			// repaints. Filters that change the bitmap in place call Invalidate themselves
			// instead.
			Image = ImageFilters.Blur(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			HideProgressBar();
		}
		// Performs an edge detect on the picture.
		public void edgesMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Edges Filter");
            LastPictureMenu = new GenericEvent(this.edgesMenuItem_Click);
			Image = ImageFilters.Edges(Image, 1f, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			HideProgressBar();
		}
		// Performs an equalize operation on the picture.
		public void equalizeMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Equalize Filter");
			LastPictureMenu = new GenericEvent(this.equalizeMenuItem_Click);
			ImageFilters.Equalize(Image, 200, 200, 200, 200, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			// Equalize edits the bitmap in place, so the repaint must be requested explicitly.
			Invalidate();
			HideProgressBar();
		}
		// Performs a 2-pass blur-and-edge Paint on the picture.
		public void paintMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Painting Filter");
			LastPictureMenu = new GenericEvent(this.paintMenuItem_Click);
			Image = ImageFilters.Paint(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			HideProgressBar();
		}
		// Performs red-eye removal on the picture.
		public void redeyeMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Redeye Filter");
			LastPictureMenu = new GenericEvent(this.redeyeMenuItem_Click);
			ImageFilters.RemoveRed(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}
		
		public void grayMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Greyscale Filter");
            LastPictureMenu = new GenericEvent(this.grayMenuItem_Click);
			ImageFilters.GrayScale(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
        }
		public void invertMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Invert Filter");
			LastPictureMenu = new GenericEvent(this.invertMenuItem_Click);

			ImageFilters.Invert(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void brighterMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Brighten Filter");
			LastPictureMenu = new GenericEvent(this.brighterMenuItem_Click);

			ImageFilters.Brightness(Image, 10, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void darkerMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Darken Filter");
			LastPictureMenu = new GenericEvent(this.darkerMenuItem_Click);

			ImageFilters.Brightness(Image, -10, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void moreContrastMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Increase Contrast Filter");
			LastPictureMenu = new GenericEvent(this.moreContrastMenuItem_Click);

			ImageFilters.Contrast(Image, 10, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void lessContrastMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Decrease Contrast Filter");
			LastPictureMenu = new GenericEvent(this.lessContrastMenuItem_Click);

			ImageFilters.Contrast(Image, -10, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void antiqueMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Antique Filter");
			LastPictureMenu = new GenericEvent(this.antiqueMenuItem_Click);

			// The order matters: grey first, then contrast, noise and a colour tint. All steps
			// share the same selection and progress bar.
			ImageFilters.GrayScale(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			ImageFilters.Contrast(Image, 2, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			ImageFilters.AddNoise(Image, 32, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			ImageFilters.Color(Image, 50, 30, 0, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void noiseMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Add Noise Filter");
			LastPictureMenu = new GenericEvent(this.noiseMenuItem_Click);

			ImageFilters.AddNoise(Image, 16, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}

		public void colorizeMenuItem_Click(object sender, EventArgs e) {
			ShowProgressBar("Colorize Filter");
			LastPictureMenu = new GenericEvent(this.colorizeMenuItem_Click);

			ImageFilters.Colorize(Image, SelectionRect,
				new ImageFilters.ProgressCallback(UpdateProgressBar));
			Invalidate();
			HideProgressBar();
		}
		
		// These methods are the right-click popup methods.
		public void setAsDesktopMenuItem_Click(object sender, EventArgs e) {
			// A fixed temp name, so each call overwrites the previous wallpaper file.
			string fileName = Path.Combine(Path.GetTempPath(), "desktop.bmp");

			// Save Picture as a temporary file.
			Image.Save(fileName, System.Drawing.Imaging.ImageFormat.Bmp);

			// Call the Win API to set this as the Desktop wallpaper.
			IO.SetDeskWallpaper(fileName);
		}
		// Saves currently displayed image.
		public void savePictureMenuItem_Click(object sender, EventArgs e) {
			// Pictures the album manager will not save in place fall back to Save As.
			if (MainWindow.AlbumManager.CanISave(mPath))
            	MainWindow.AlbumManager.SaveImage(Image, mPath);
			else
				saveAsPictureMenuItem_Click(sender, e);
		}

		// Use High-Quality Resizing.
		// WARNING: causes it to reset the bitmap.
		public void resizeMenuItem_Click(object sender, EventArgs e) {
			// The setter disposes the previous bitmap. The new size is the displayed size, so the
			// current zoom is baked in, and a selection in the old size's pixels is dropped.
			Image = new Bitmap(Image, ImageRect.Width, ImageRect.Height);
			SelectionRect = Rectangle.Empty;
			Invalidate();
		}
		// Prompts the user to save with a new file name.
		public void saveAsPictureMenuItem_Click(object sender, EventArgs e) {
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory =
				Path.Combine(System.Environment.GetFolderPath(
				System.Environment.SpecialFolder.Personal),
				"My Pictures");
			
			dlg.Filter = "jpg files (*.jpg)|*.jpg|All files (*.*)|*.*";
			if (dlg.ShowDialog() == DialogResult.OK)
				IO.SaveBitmap(Image, dlg.FileName, 80);
		}
		// Revert the image back to the original
		public void revertMenuItem_Click(object sender, EventArgs e) {
			Image = IO.LoadBitmap(mPath);
		}
		// Rotates the image left.
		public void rotateLeftMenuItem_Click(object sender, EventArgs e) {
			Image.RotateFlip(RotateFlipType.Rotate270FlipNone);
			// Rotation invalidates selection coordinates. Writing the field does not raise
			// CanCropPicture_Changed.
			mSelectionRect = Rectangle.Empty;
			Invalidate();
		}
		// Rotate the image right.
		public void rotateRightMenuItem_Click(object sender, EventArgs e) {
			Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
			mSelectionRect = Rectangle.Empty;
			Invalidate();
		}
		// Copies to Clipboard
		public void copyMenuItem_Click(object sender, EventArgs e) {
			CopyToClipboard();
		}
		// Crop the image to the selection.
		public void cropMenuItem_Click(object sender, EventArgs e) {
			Crop();
		}
		// Changes the image to fit in the window.
		public void bestFitMenuItem_Click(object sender,
			System.EventArgs e) {
			BestFit = true;
		}
		// Disables Best-Fit.  Displays image in Actual Size.
		public void actualSizeMenuItem_Click(object sender,
			System.EventArgs e) {
			BestFit = false;
			Zoom = 1.0f;
		}
		
		private void CenterAfterZoom()
		{
			// Records which fraction of the image sits at the view centre, using the pre-zoom
			// ImageRect, since layout is only recomputed at paint. For example, the centre at 300
			// pixels into a 600-wide image gives 0.5.
			float pcx = (float)(Width / 2 - AutoScrollPosition.X) / (float) ImageRect.Size.Width;
			float pcy = (float)(Height / 2 - AutoScrollPosition.Y) / (float) ImageRect.Size.Height;

			Point newCenter = new Point(
				Width / 2 - (int) (Image.Size.Width * Zoom * pcx),
                Height / 2 - (int) (Image.Size.Height * Zoom * pcy));

				// Scrolls so the same image fraction lands at the view centre after zooming.
				AutoScrollPosition = new Point(-newCenter.X, -newCenter.Y);
		}

		// Zooms in to the image
		public void zoomInMenuItem_Click(object sender,
			System.EventArgs e) {
			BestFit = false;
			// Each step zooms by 10 percent, capped at 16 times.
			Zoom *= 1.1f;
			if (Zoom > 16.0) Zoom = 16.0f;
			CenterAfterZoom();
		}
		// Zooms out of the image.
		public void zoomOutMenuItem_Click(object sender,
			System.EventArgs e) {
			BestFit = false;
			Zoom /= 1.1f;
			// The lower limit of 0.1 keeps the image visible and the zoom non-zero for the
			// divisions in the coordinate conversions.
			if (Zoom < 0.1) Zoom = 0.1f;
			CenterAfterZoom();
		}
		// A printdocument callback for the image.
		private void printDocument_PrintPage(object sender,
			System.Drawing.Printing.PrintPageEventArgs e) {
			
			// Draw the image centered on the page
			Graphics g = e.Graphics;
			Bitmap footer = IO.ResourceBitmapNamed("img.footer.png");
			Rectangle youArePrinting =
				new Rectangle(e.MarginBounds.X, e.MarginBounds.Y,
				e.MarginBounds.Width, e.MarginBounds.Height - 72);
			g.DrawImage(Image, Geometry.FitSizeCenteredIn(
				new System.Drawing.Size(Image.Width, Image.Height),
				youArePrinting));
			
			// Say "You are printing from VelveTia"
			g.DrawImage(footer, e.MarginBounds.Left, e.MarginBounds.Bottom - 45);
		}
		// Opens a dialog box to print the image.
		public void print_Click(object sender,
			System.EventArgs e) {
			PrintForm pf = new PrintForm(mPath);
			pf.Show();
		}
		// Renders the image to a preview window.
		public void printPreviewMenuItem_Click(object sender,
			System.EventArgs e) {
			PrintPreviewDialog dlg = new PrintPreviewDialog();
			dlg.Document = mPrintDocument;
			dlg.ShowDialog();
		}
		public void printPageSetupMenuItem_Click(object sender,
			System.EventArgs e) {
			Margins defMargins = new Margins();

			PageSetupDialog dlg = new PageSetupDialog();
			dlg.PageSettings = mPageSettings;
			dlg.PrinterSettings = mPrinterSettings;
			dlg.AllowMargins = true;
			dlg.AllowOrientation = true;
			dlg.AllowPaper = true;
			dlg.MinMargins = defMargins;
			dlg.ShowDialog();
			mPrintDocument.DefaultPageSettings = mPageSettings;
		}
		#endregion

		private void PictureView_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys are handled by the hosting PictureWindow. They are ignored when the control
			// sits in any other parent.
			PictureWindow pw = Parent as PictureWindow;
			if (pw != null)
				pw.PictureWindow_KeyDown(sender, e);
		}
	}
}
