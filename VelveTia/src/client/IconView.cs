/*
 * Draws a scrollable grid of thumbnails with captions from a datasource, and keeps a multi-item
 * selection over them that the mouse, the keyboard and a context menu change. Layout is recomputed
 * at each paint by UpdateDimensions. RectForIndex, IndexAtPoint and SelectRect then use its column
 * and row counts to map between item indices and scrolled coordinates. The selection is a
 * hashtable keyed and valued by index. MouseDown copies it, so that each rubber-band move can
 * restore that copy before applying the rectangle, and MouseUp ends any drag. Paste, delete,
 * caption edits and item drags are passed out through delegates and events, while copy, rotate and
 * wallpaper work on the item's image file directly.
 */
namespace velvetia.client
{
	// IconView.cs

	using System;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Collections;
	using System.IO;


	public class IconView : AlbumViewType, IIconViewDatasource
	{
		private Container				components;
		private ToolTip					tooltip;

		// selection management
		private Hashtable				mSelectedItems;
		/// <summary>
		/// Copy of the selection taken at every mouse press; UndoSelection restores it before each
		/// new rubber-band block is applied, so cells the rectangle leaves again return to their
		/// state at the press.
		/// </summary>
		private Hashtable				mPreviousSelection;

		// gridded layout management
		private int						mIconSize;
		private int						mHGap;
		private int						mVGap;
		private int						mTopGap;
		/// <summary>
		/// Grid shape set by UpdateDimensions; mCols is at least 1 once a paint has run and 0
		/// before, which is why RectForIndex checks for zero.
		/// </summary>
		protected int					mCols;
		protected int					mRows;
		/// <summary>
		/// Drawable width (control width less a vertical scrollbar) and full content height; both
		/// feed the scroll extent and the background fill.
		/// </summary>
		protected int					mDrawWidth;
		protected int					mDrawHeight;

		/// <summary>
		/// Item whose tooltip was last set, so MouseMove only calls SetToolTip on entering a
		/// different item; -1 means none.
		/// </summary>
		private int						mOverIndex;
		/// <summary>
		/// Rubber band in scrolled coordinates, kept with non-negative width and height and reset
		/// to Empty at each press.
		/// </summary>
		private Rectangle				mSelectionRect;
		/// <summary>
		/// Press point in scrolled coordinates; drag distances and the rubber band's fixed corner
		/// are measured from it.
		/// </summary>
		private Point					mDownPoint;
		private DragStates				mDragState;
		private int						mClickedIndex;
		/// <summary>
		/// Set only by a plain press that clears the selection, to the pressed index or -1; a later
		/// shift selection ranges from here.
		/// </summary>
		private int						mAnchorIndex;
		/// <summary>
		/// Created on first use by BoldFont and disposed with the control.
		/// </summary>
		private Font					mBoldFont;

		private EventHandler			mPasteEventHandler;
		private EventHandler			mDeleteEventHandler;
		private static StringFormat		mCaptionFormat;

		static IconView()
		{
			// Shared by every instance: captions are left-aligned on one line and cut with an
			// ellipsis when wider than their strip.
			mCaptionFormat = new StringFormat();
			mCaptionFormat.Alignment = StringAlignment.Near;
			mCaptionFormat.Trimming = StringTrimming.EllipsisCharacter;
			mCaptionFormat.FormatFlags |= StringFormatFlags.NoWrap;
		}

		#region Constructor & Cleanup

		public IconView() : this(null) {}

		/// <summary>Shows ds, or, with none, this view's own empty set.</summary>
		public IconView(IIconViewDatasource ds)
		{
			mSelectedItems = new Hashtable();
			// These agree with the DefaultValue attributes on IconSize and the gap properties,
			// which the designer compares against when deciding what to serialize.
			mIconSize = 32;
			mHGap = mVGap = mTopGap = 8;
			mOverIndex = -1;
			InitializeComponent();
			Datasource = (ds == null) ? this : ds;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) components.Dispose();
				mSelectedItems.Clear();
				mSelectedItems = null;
				if (mBoldFont != null)
				{
					mBoldFont.Dispose();
					mBoldFont = null;
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tooltip = new ToolTip(this.components);
			this.Name = "IconView";
			this.Size = new System.Drawing.Size(384, 376);
			this.MouseUp += new MouseEventHandler(this.IconView_MouseUp);
			this.Paint += new PaintEventHandler(this.IconView_Paint);
			this.MouseMove += new MouseEventHandler(this.IconView_MouseMove);
			this.MouseDown += new MouseEventHandler(this.IconView_MouseDown);
		}
		#endregion

		#region External Interface


		/// <summary>
		/// Each setter only invalidates; the grid is recomputed from these values at the next
		/// paint.
		/// </summary>
		[DefaultValue(32), Category("Appearance"),
		Description("The size (square) of each icon.")]
		public int IconSize
		{
			set { mIconSize = value; Invalidate(); }
			get { return mIconSize; }
		}

		[DefaultValue(8), Category("Appearance"),
		Description("The horizontal gap between icons.")]
		public int HGap
		{
			set {mHGap = value; Invalidate(); }
			get { return mHGap; }
		}

		[DefaultValue(8), Category("Appearance"),
		Description("The vertical gap between icons.")]
		public int VGap
		{
			set { mVGap = value; Invalidate(); }
			get { return mVGap; }
		}


		[DefaultValue(8), Category("Appearance"),
		Description("The vertical gap above the first row of icons.")]
		public int TopGap
		{
			set { mTopGap = value; Invalidate(); }
			get { return mTopGap; }
		}

		[Category("Action"),
		Description("Fired whenever the selection changes.")]
		public event EventHandler SelectedIndexChanged;

		[Category("Action"),
		Description("Occurs when the user edits a caption.")]
		public event IconViewCaptionChangedEventHandler LocalCaptionChanged;

		/// <summary>
		/// Single-handler delegate properties rather than events: assigning replaces the handler,
		/// and Paste and Delete invoke it with this view as sender and null arguments.
		/// </summary>
		public EventHandler PasteEventHandler
		{
			set { mPasteEventHandler = value; }
			get { return mPasteEventHandler; }
		}

		public EventHandler DeleteEventHandler
		{
			set { mDeleteEventHandler = value; }
			get { return mDeleteEventHandler; }
		}

		/// <summary>
		/// Built from Font on the first read and then cached, so a later change of Font does not
		/// reach it.
		/// </summary>
		public Font BoldFont
		{
			get
			{
				if (mBoldFont == null)
					mBoldFont = new Font(Font.FontFamily, Font.Size, FontStyle.Bold);
				return mBoldFont;
			}
		}
		#endregion

		#region Control Geometry

		/// <summary>
		/// Icon square of item i in scrolled coordinates, filled row by row; the caption strip
		/// below is not included. With IconSize 32, gaps 8 and 5 columns, i = 7 gives row 1, col 2,
		/// so left 8 + 2 * 40 = 88 and top 8 + 40 = 48.
		/// </summary>
		protected Rectangle RectForIndex(int i)
		{
			if (mCols == 0) return Rectangle.Empty;

			int row = i / mCols;
			int col = i - row * mCols;
			int left = HGap + col * (IconSize + HGap);
			int top = TopGap + row * (IconSize + VGap);
			return new Rectangle(left, top, IconSize, IconSize);
		}

		/// <summary>
		/// Integer division counts a point in the gap right of a cell as that cell's column: with
		/// IconSize 32 and HGap 8, x = 79 gives 71 / 40 = 1. IndexAtPoint filters such points out;
		/// SelectRect keeps them.
		/// </summary>
		private int ColForPoint(Point p)
		{
			return (p.X - HGap) / (IconSize + HGap);
		}

		private int RowForPoint(Point p)
		{
			return (p.Y - TopGap) / (IconSize + VGap);
		}

		/// <summary>
		/// Hit test in client coordinates; gives -1 for gaps, for cells past the end of the data
		/// and for the margin around the image itself.
		/// </summary>
		private int IndexAtPoint(int x, int y)
		{
			Point p = PointViewToScrolled(x, y);
			int col = ColForPoint(p);
			int row = RowForPoint(p);
			int i, j, index = -1;

			// Offset of the point inside its cell; a point in a gap gets an offset of IconSize or
			// more and fails the test below, e.g. x = 80 gives col 1 and i = 80 - 8 - 40 = 32.
			i = p.X - HGap - col * (IconSize + HGap);
			j = p.Y - TopGap - row * (IconSize + VGap);

			if ((i > 0) && (i < IconSize) && (j > 0) && (j < IconSize)
				&& (col < mCols) && (row < mRows))
			{
				index = row * mCols + col;
				if (index < Datasource.IconCount())
				{
					Bitmap b = Datasource.IconImage(index);
					Rectangle newbounds = RectForIndex(index);
					// The hit area is the bitmap's size scaled by IconSize over the thumbnail
					// size, placed in the cell by util.Geometry.FitSizeCenteredIn; a point in the
					// cell but outside that area gives -1.
					Size maxsize = new Size((IconSize * b.Size.Width) / protocol.FileElement.THUMBNAIL_SIZE,
						(IconSize * b.Size.Height) / protocol.FileElement.THUMBNAIL_SIZE);

					Rectangle imageBounds = util.Geometry.FitSizeCenteredIn(maxsize, newbounds);
					if (!imageBounds.Contains(p))
						index = -1;
				}
				else
				{
					index = -1;
				}
			}
			return index;
		}
		#endregion

		#region Drawing

		/// <summary>
		/// With Width 384, a 17-pixel scrollbar and 20 items: drawWidth 367, 367 / 40 = 9 columns,
		/// (20 + 8) / 9 = 3 rows by ceiling division, content height 8 + 3 * 40 = 128, and the
		/// scroll extent's height is raised to the control's 376.
		/// </summary>
		public virtual void UpdateDimensions()
		{
			mDrawWidth =  Width - SystemInformation.VerticalScrollBarWidth;
			mCols = mDrawWidth / (IconSize + HGap);
			if (mCols == 0) mCols = 1;
			mRows = (Datasource.IconCount() + mCols - 1) / mCols;

			mDrawHeight = TopGap + (mRows * (IconSize + VGap));
			AutoScrollMinSize = new Size(mDrawWidth, Math.Max(Height, mDrawHeight));
		}

		/// <summary>
		/// Order matters: gradient, background image and border are drawn in client coordinates
		/// first, then the transform shifts all later drawing by the scroll offset, so item
		/// rectangles and the rubber band are drawn in scrolled coordinates as they are. Layout is
		/// refreshed first so a resize or a new item count takes effect.
		/// </summary>
		private void IconView_Paint(object sender, PaintEventArgs e)
		{
			UpdateDimensions();

			Graphics g = e.Graphics;
			g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			Size s = new System.Drawing.Size(Math.Max(mDrawWidth, Width), Math.Max(mDrawHeight, Height));
			// AutoScrollPosition is zero or negative, so when scrolled the gradient starts above
			// the view and moves with the content.
			Rectangle r = new Rectangle(AutoScrollPosition, s);

			using (System.Drawing.Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(r, 
					   System.Drawing.Color.LightGray,
					   System.Drawing.Color.DimGray,
					   System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal))
				   g.FillRectangle(brush, r);

			if (this.BackgroundImage != null)
				e.Graphics.DrawImage(this.BackgroundImage, this.Width/2 - this.BackgroundImage.Width/2,
					this.Height/2 - this.BackgroundImage.Height/2);

			ControlPaint.DrawBorder3D(g, r);

			g.TranslateTransform(AutoScrollPosition.X, AutoScrollPosition.Y);

			int count = Datasource.IconCount();

			for (int i = 0; i < count; ++i)
			{
				Bitmap bm = Datasource.IconImage(i);
				bool h = Datasource.IconIsHighlighted(i);
				string caption = Datasource.IconCaption(i);

				Rectangle bounds = RectForIndex(i);
				Rectangle imageBounds = util.Geometry.FitSizeCenteredIn(bm.Size, bounds);
				Rectangle outline = imageBounds;
				outline.Inflate(1, 1);

				// Missing items get no backing behind the image; highlighted ones get a green
				// backing here and a bold caption below.
				if (!Datasource.IconIsMissing(i))
					g.FillRectangle(h ? Brushes.LightGreen : Brushes.White, outline);

				g.DrawImage(Datasource.IconImage(i), imageBounds);

				if (IndexIsSelected(i))
				{
					// A half-transparent tint over the image marks the selection.
					Brush b = new SolidBrush(Color.FromArgb(128, Color.CornflowerBlue));
					try
					{
						g.FillRectangle(b, imageBounds);
					}
					finally
					{
						if (b != null) b.Dispose();
					}
				}

				Font f = h ? BoldFont : Font;
				Rectangle textBounds = bounds;
				// The caption strip starts one pixel below the icon square, one font line tall and
				// as wide as the icon.
				textBounds.Offset(0, IconSize + 1);
				textBounds.Height = f.Height;
				g.DrawString(caption, f, Brushes.Black, textBounds, mCaptionFormat);
			}
			// Drawn last so the rubber band lies over the items.
			if (mDragState == DragStates.SelectingRectangle)
			{
				Brush b = new SolidBrush(Color.FromArgb(128, Color.Orange));
				try
				{
					g.FillRectangle(b, mSelectionRect);
					// The transform has already applied the scroll offset, so the border goes
					// where the fill is.
					ControlPaint.DrawBorder3D(g,
						mSelectionRect,
						Border3DStyle.Bump);
				}
				finally
				{
					if (b != null) b.Dispose();
				}
			}
		}
		#endregion
		#region Mouse Handling

		/// <summary>
		/// Client to scrolled coordinates: scrolled down 100 pixels, AutoScrollPosition.Y is -100,
		/// so a client y of 20 becomes 120.
		/// </summary>
		private Point PointViewToScrolled(int x, int y)
		{
			return new Point(x - AutoScrollPosition.X, y - AutoScrollPosition.Y);
		}

		/// <summary>
		/// Scrolled to client coordinates, for Invalidate calls, which do not go through the paint
		/// transform.
		/// </summary>
		private Rectangle RectScrolledToView(Rectangle r)
		{
			Rectangle rect = r;
			rect.Offset(AutoScrollPosition);
			return rect;
		}

		#endregion

		#region Context menu
		/// <summary>
		/// Open is routed through the double-click handling, so whatever listens for DoubleClick
		/// carries it out.
		/// </summary>
		private void ContextMenu_Open(object sender, EventArgs e)
		{
			if (SelectedIndex != -1) OnDoubleClick(new EventArgs());
		}

		/// <summary>
		/// Acts on SelectedIndex only. The clipboard gets the bitmap loaded from the item's file
		/// plus its caption as text; the true argument keeps the data after the application exits.
		/// </summary>
		public void Copy()
		{
			int i = SelectedIndex;
			if (i != -1)
			{
				DataObject data = new DataObject(DataFormats.Bitmap, 
					new Bitmap(Datasource.ImagePath(i)));
				data.SetData(DataFormats.StringFormat, Datasource.IconCaption(i));
				Clipboard.SetDataObject(data, true);
			}
		}

		public void Paste()
		{
			if (PasteEventHandler != null)
			{
				PasteEventHandler.Invoke(this, null);
			}
		}

		private void ContextMenu_Paste(object sender, EventArgs e)
		{
			Paste();
		}

		private void ContextMenu_Copy(object sender, EventArgs e)
		{
			Copy();
		}

		public void Delete()
		{
			if (DeleteEventHandler != null)
			{
				DeleteEventHandler.Invoke(this, null);
			}
		}

		private void ContextMenu_Delete(object sender, EventArgs e)
		{
			Delete();
		}

		/// <summary>
		/// The image is written as BMP under a fixed name in the temp folder, replacing the
		/// previous one, and that path is handed to SetDeskWallpaper.
		/// </summary>
		private void ContextMenu_SetAsDesktop(object sender, EventArgs e)
		{
			int i = SelectedIndex;
			if (i != -1)
			{
				Bitmap b = new Bitmap(Datasource.ImagePath(i));
				string wpdir = System.IO.Path.GetTempPath();
				string wpfile = System.IO.Path.Combine(wpdir, "desktop.bmp");
				b.Save(wpfile, System.Drawing.Imaging.ImageFormat.Bmp);
				b.Dispose();
				util.IO.SetDeskWallpaper(wpfile);
			}
		}

		private enum Direction { left, right };
		/// <summary>
		/// Left is a 270-degree clockwise turn, right a 90-degree one; the bitmap is saved back
		/// over the item's file through the album manager, and the item is then selected again with
		/// notification.
		/// </summary>
		private void rotateSelectedImageAndSave(Direction direction)
		{
			int i = SelectedIndex;
			if (i != -1)
			{
				string path = Datasource.ImagePath(i);
				// A copy, so the file is free to be saved over.
				Bitmap bm = util.IO.LoadBitmap(path);
				if (direction == Direction.left)
					bm.RotateFlip(RotateFlipType.Rotate270FlipNone);
				else
					bm.RotateFlip(RotateFlipType.Rotate90FlipNone);

				MainWindow.AlbumManager.SaveImage(bm, path);
				bm.Dispose();
				SelectOne(i, true);
			}
		}

		private void ContextMenu_RotateLeft(object sender, EventArgs e)
		{
			rotateSelectedImageAndSave(Direction.left);
		}

		private void ContextMenu_RotateRight(object sender, EventArgs e)
		{
			rotateSelectedImageAndSave(Direction.right);
		}

		/// <summary>
		/// Places a TextBox over the caption strip of the selected item; its position starts in
		/// scrolled coordinates, so the vertical scroll offset is added. The edit is committed only
		/// when the box loses focus.
		/// </summary>
		private void ContextMenu_EditCaption(object sender, EventArgs e)
		{
			int i = SelectedIndex;
			if (i != -1)
			{
				TextBox editor = new TextBox();
				Controls.Add(editor);

				Rectangle rect = RectForIndex(i);
				editor.Location = rect.Location;
				editor.Top += IconSize + AutoScrollPosition.Y;
				editor.Width = rect.Width;
				editor.Height = Font.Height + 4;
				editor.Text = Datasource.IconCaption(i);
				editor.KeyDown += new KeyEventHandler(EditorKeyDown);
				editor.LostFocus += new EventHandler(EditorLostFocus);
				editor.Focus();
				editor.Show();
				MainWindow.Instance.ActiveControl = editor;
			}
		}

		/// <summary>
		/// Escape restores the stored caption and then acts as Enter; both move focus back to the
		/// view, which raises LostFocus on the box, where the text is compared and committed.
		/// </summary>
		private void EditorKeyDown(object sender, System.Windows.Forms.KeyEventArgs args)
		{
			TextBox t = (TextBox)sender;
			switch (args.KeyCode)
			{
				case Keys.Escape:
					t.Text = Datasource.IconCaption(SelectedIndex);
					goto case Keys.Enter;

				case Keys.Enter:
					MainWindow.Instance.ActiveControl = this;
					Focus();
					break;
			}
		}

		/// <summary>
		/// Runs on every focus loss: the box is removed and disposed first, then the trimmed text
		/// is stored only if it differs from the current caption, and LocalCaptionChanged reports
		/// the index.
		/// </summary>
		private void EditorLostFocus(object sender, EventArgs args)
		{
			TextBox t = (TextBox)sender;
			string newValue = t.Text.Trim();
			t.Hide();
			Controls.Remove(t);
			t.Dispose();
			int index = SelectedIndex;
			if (index != -1)
			{
				if (!Datasource.IconCaption(index).Equals(newValue))
				{
					Datasource.SetIconCaption(index, newValue);
					if (LocalCaptionChanged != null)
						LocalCaptionChanged(this, index);
				}
			}
		}

		#endregion

		#region Keystrokes
		/// <summary>
		/// Lets outside code feed keys into the same handling as dialog keys; the result is
		/// dropped.
		/// </summary>
		public override void ProcessKey(Keys keyData)
		{
			ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Left and Right move a single selection with wraparound: with 5 items Right from 4 gives
		/// 0, and Left with nothing selected gives -2, wrapped to 4. Up and Down go to the main
		/// window. A move clears the selection, selects, scrolls into view and returns false; other
		/// keys go to the base class.
		/// </summary>
		protected override bool ProcessDialogKey(Keys keyData)
		{
			int index = SelectedIndex;
			switch (keyData)
			{
				case Keys.Right:
					index++;
					if (index >= Datasource.IconCount()) index = 0;
					break;
				case Keys.Left:
					index--;
					if (index < 0) index = Datasource.IconCount() - 1;
					break;
				case Keys.Up:
				case Keys.Down:
					MainWindow.Instance.ProcessAlbumKey(keyData);
					return false;
				case Keys.Enter:
					return false;
			}
			if (index != SelectedIndex)
			{
				mSelectedItems.Clear();
				SelectOne(index, true);
				ScrollToItem(index);
				Invalidate();
				return false;
			}
			return base.ProcessDialogKey(keyData);
		}

		/// <summary>
		/// Scrolls the least distance that brings item i, with one gap around it, into view;
		/// columns and rows are checked separately and each change is applied at once.
		/// </summary>
		public void ScrollToItem(int i)
		{
			Rectangle itemR = RectForIndex(i);
			Rectangle viewR = new Rectangle(AutoScrollPosition, Size);
			Point p = AutoScrollPosition;
			// The position reads negative and is set positive.
			int x = -p.X, y = -p.Y;

			// The item's left edge minus one gap lies left of the visible area.
			if (itemR.X - HGap < -viewR.X)
			{
				x = itemR.X - HGap;
				AutoScrollPosition = new Point(x, y);
			}
			else if (itemR.X + itemR.Width > -viewR.X + viewR.Width)
			{
				// This places the right edge of item i, plus one gap, at the right edge of the
				// view.
				x = itemR.X + itemR.Width + HGap - Size.Width;
				AutoScrollPosition = new Point(x, y);
			}
			// Rows likewise, the caption below the icon included.
			if (itemR.Y - TopGap < -viewR.Y)
			{
				y = itemR.Y - TopGap;
				AutoScrollPosition = new Point(x, y);
			}
			else if (itemR.Y + itemR.Height + VGap > -viewR.Y + viewR.Height)
			{
				// Example: at the top of a view 376 high, an item with top 408 has 408 + 32 + 8 =
				// 448 past 376, so y = 448 - 376 = 72.
				y = itemR.Y + itemR.Height + VGap - Size.Height;
				AutoScrollPosition = new Point(x, y);
			}
		}

		#endregion

		#region Selection Management
		public void RemoveTooltip()
		{
			tooltip.RemoveAll();
		}

		/// <summary>
		/// Key and value are both the index, so selecting an already selected item still leaves one
		/// entry; only the icon square is repainted.
		/// </summary>
		public override void SelectIndex(int index)
		{
			mSelectedItems[index] = index;
			Invalidate(RectForIndex(index));
		}

		public void DeselectIndex(int index)
		{
			mSelectedItems.Remove(index);
			Invalidate(RectForIndex(index));
		}

		private bool IndexIsSelected(int index)
		{
			return (index >= 0 && index <= Datasource.IconCount() && mSelectedItems[index] != null);
		}

		/// <summary>
		/// Clearing first drops any entry at or past the current count.
		/// </summary>
		public void SelectAll()
		{
			mSelectedItems.Clear();
			int count = Datasource.IconCount();
			for (int i = 0; i < count; ++i) mSelectedItems[i] = i;
			Invalidate();
		}

		public void DeselectAll()
		{
			mSelectedItems.Clear();
			Invalidate();
		}

		/// <summary>
		/// Applies index using the modifier keys held at the time of the call: Shift adds the range
		/// from the anchor, Control toggles, and with neither index is added without clearing, so
		/// callers wanting a single item clear first. -1 clears everything. notify false lets
		/// SelectRect raise one event for a whole block.
		/// </summary>
		public void SelectOne(int index, bool notify)
		{
			if (index == -1)
			{
				mSelectedItems.Clear();
				Invalidate();
			}
			else
			{
				// Example: anchor 2 and index 6 select 2 through 6, and entries already selected
				// stay.
				if ((ModifierKeys & Keys.Shift) == Keys.Shift)
				{
					int low = Math.Min(index, mAnchorIndex);
					int high = Math.Max(index, mAnchorIndex);
					// With no anchor (a click on empty space), the range is the index alone.
					if (low < 0) low = index;

					for (int i = low; i <= high; ++i) SelectIndex(i);
				}
				else if ((ModifierKeys & Keys.Control) == Keys.Control)
				{
					if (IndexIsSelected(index)) DeselectIndex(index);
					else SelectIndex(index);
				}
				else // no modifiers
				{
					SelectIndex(index);
				}
			}
			if (notify && SelectedIndexChanged != null)
				SelectedIndexChanged(this, new EventArgs());
		}
		#endregion
		#region Mouse input

		/// <summary>
		/// Builds a fresh menu on each call. With nothing selected only Paste is enabled; with
		/// several selected, caption editing and both rotations are off; with one, those three
		/// follow CanEditCaption.
		/// </summary>
		private void ShowContextMenu(Point downpoint)
        {
			MenuItem open_item = new MenuItem("Open", new EventHandler(ContextMenu_Open));
			MenuItem caption_item 
				= new MenuItem("Edit Caption...", new EventHandler(ContextMenu_EditCaption));
			MenuItem wallpaper_item 
				= new MenuItem("Set as Desktop", new EventHandler(ContextMenu_SetAsDesktop));
			MenuItem rotateright_item 
				= new MenuItem("Rotate Right", new EventHandler(ContextMenu_RotateRight));
			MenuItem rotateleft_item 
				= new MenuItem("Rotate Left", new EventHandler(ContextMenu_RotateLeft));
			MenuItem copy_item = new MenuItem("Copy", new EventHandler(ContextMenu_Copy));
			MenuItem paste_item = new MenuItem("Paste", new EventHandler(ContextMenu_Paste));
			MenuItem delete_item = new MenuItem("Delete", new EventHandler(ContextMenu_Delete));

			if (mSelectedItems.Count == 0)
			{
				open_item.Enabled = 
					caption_item.Enabled = 
					wallpaper_item.Enabled = 
					rotateright_item.Enabled = 
					rotateleft_item.Enabled =
					copy_item.Enabled =
					delete_item.Enabled = false;
				paste_item.Enabled = true;
			}

			if (mSelectedItems.Count > 1)
				caption_item.Enabled = rotateright_item.Enabled
					= rotateleft_item.Enabled = false;
			else if (SelectedIndex > -1)
			{
				caption_item.Enabled =
					rotateright_item.Enabled = 
					rotateleft_item.Enabled = Datasource.CanEditCaption(SelectedIndex);
			}

			ContextMenu menu = new ContextMenu (
				new MenuItem[] { open_item, caption_item, wallpaper_item, rotateright_item,
								 rotateleft_item, copy_item, paste_item, delete_item });

			menu.Show(this, downpoint);
        }

		/// <summary>
		/// A plain press on empty space or an unselected item clears the selection and sets the
		/// anchor; a plain press on a selected item keeps the whole selection, so a drag carries
		/// all of it and MouseUp narrows it if no drag starts. The copy is taken before the pressed
		/// item is applied, and the menu opens after, so it sees the new selection.
		/// </summary>
		private void IconView_MouseDown(object sender, MouseEventArgs e)
		{
			Focus();
			MainWindow.Instance.ActiveControl = this;
			mClickedIndex = IndexAtPoint(e.X, e.Y);
			// Empty space starts a rubber band; on an item the press waits for the pointer to move
			// more than 4 pixels before a drag starts.
			mDragState = (mClickedIndex == -1) 
				? DragStates.SelectingRectangle : DragStates.DragHysterisis;
			mDownPoint = PointViewToScrolled(e.X, e.Y);
			mSelectionRect = Rectangle.Empty;

			if ((ModifierKeys
			     & (Keys.Control | Keys.Shift)) == 0)
			{
				// No special modifiers were held down.  If the user clicked elsewhere
				// or on an unselected item, clear the selection now.

				if (mClickedIndex == -1 || !IndexIsSelected(mClickedIndex))
				{
					mAnchorIndex = mClickedIndex;
					DeselectAll();
				}
			}

			if ((ModifierKeys & Keys.Shift) == Keys.Shift)
			{
				// we're starting a group selection and will restore at the end only if all
				// the original selections are still selected.
				DeselectAll();
			}

			mPreviousSelection = (Hashtable)mSelectedItems.Clone();
			SelectOne(mClickedIndex, true);

			if (e.Button == MouseButtons.Right) ShowContextMenu(new Point(e.X, e.Y));
        }

		/// <summary>
		/// Restores the copy from the last press; before any press there is none and nothing
		/// changes.
		/// </summary>
		private void UndoSelection()
		{
			if (mPreviousSelection != null)
			{
				mSelectedItems.Clear();
				foreach (object key in mPreviousSelection.Keys)
					mSelectedItems[key] = mPreviousSelection[key];
				Invalidate();
			}
		}

		/// <summary>
		/// Selects and deselects tiles as appropriate to match the given rectangle's position
		/// and size.  mLastSelectedRowColRect is updated to match the state of the items
		/// just before exiting (since dragging out tiles need not add sequentially.)
		/// </summary>
		/// <param name="r"></param>
		private Rectangle mLastSelectedRowColRect;

		/// <summary>
		/// Maps the rubber band's corners to cells, clips the block to the grid, and redoes the
		/// selection only when the clipped block differs from the last one. Example with IconSize
		/// 32 and gaps 8: corners (50, 50) and (130, 90) give columns 1 to 3 and rows 1 to 2, since
		/// 122 / 40 = 3 and 82 / 40 = 2.
		/// </summary>
		private void SelectRect(Rectangle r)
		{
			Point lrc = new Point(r.Right, r.Bottom);
			int topRow = RowForPoint(r.Location);
			int leftCol = ColForPoint(r.Location);
			int botRow = RowForPoint(lrc);
			int rightCol = ColForPoint(lrc);
			Rectangle newRectInRowsCols = new Rectangle(leftCol, topRow,
				(rightCol - leftCol) + 1, (botRow - topRow) + 1);
			Rectangle boundingRectInRowsCols = new Rectangle(0, 0, mCols, mRows);

			boundingRectInRowsCols.Intersect(newRectInRowsCols);

			if ((boundingRectInRowsCols.Width > 0) && (boundingRectInRowsCols.Height > 0)
				&& (!mLastSelectedRowColRect.Equals(boundingRectInRowsCols)))
			{
				UndoSelection();
				mLastSelectedRowColRect  = boundingRectInRowsCols;

				for (int y = boundingRectInRowsCols.Top; 
					y < boundingRectInRowsCols.Bottom; ++y)
					for (int x = boundingRectInRowsCols.Left; 
						x < boundingRectInRowsCols.Right; ++x)
					{
						// The last row can be partial, so cells past the item count are skipped.
						int index = (y * mCols) + x;
						if (index < Datasource.IconCount()) 
							SelectOne(index, false);
					}
				if (SelectedIndexChanged != null)
					SelectedIndexChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Updates the tooltip for the item under the pointer, then continues any drag that
		/// MouseDown started.
		/// </summary>
		private void IconView_MouseMove(object sender, MouseEventArgs e)
		{
			int i = IndexAtPoint(e.X, e.Y);
			if (i >= 0)
			{
				if (i != mOverIndex)
				{
					mOverIndex = i;
					tooltip.SetToolTip(this, Datasource.Tip(i));
				}
			}
			else
			{
				tooltip.RemoveAll();
			}
			if (mDragState != DragStates.NotDragging)
			{
				Point po = PointViewToScrolled(e.X, e.Y);
				int dx = Math.Abs(po.X - mDownPoint.X);
				int dy = Math.Abs(po.Y - mDownPoint.Y);
				ArrayList icons;

				switch (mDragState)
				{
				case DragStates.SelectingRectangle:
					// Both the old and the new band are repainted, so the previous outline is
					// erased.
					Invalidate(RectScrolledToView(mSelectionRect));

					mSelectionRect.X = Math.Min(po.X, mDownPoint.X);
					mSelectionRect.Y = Math.Min(po.Y, mDownPoint.Y);
					mSelectionRect.Width = dx;
					mSelectionRect.Height = dy;  

					SelectRect(mSelectionRect);	            
					Invalidate(RectScrolledToView(mSelectionRect));

					// While the pointer is above or below the control, each move scrolls 10 pixels
					// that way; without movement there is no scrolling.
					if (e.Y > Height)
						AutoScrollPosition = new Point(-AutoScrollPosition.X, 
							-AutoScrollPosition.Y + 10);
					else if (e.Y < 0)
						AutoScrollPosition = new Point(-AutoScrollPosition.X, 
							-AutoScrollPosition.Y - 10);
					break;
				case DragStates.DragHysterisis:
					// The drag carries every selected index, not only the pressed one. Without an
					// ItemDrag handler the state stays unchanged, so MouseUp still treats the
					// press as a click.
					if (dx > 4 || dy > 4)
					{
						if (ItemDrag != null)
						{
							icons = new ArrayList();
							foreach (int i2 in mSelectedItems.Keys)
								icons.Add(i2);
							ItemDrag(this, new IconViewItemDragEventArgs(icons, e.Button));
							mDownPoint.X = mDownPoint.Y = 0;
							mDragState = DragStates.NotDragging;
						}
					}
					break;
				}
			}
        }

		public delegate void IconViewItemDragEventHandler(object source, IconViewItemDragEventArgs args);
		public delegate void IconViewCaptionChangedEventHandler(object source, int item);

		[Category("Action"), 
		Description("Occurs when the user begins dragging an item.")]
		public event IconViewItemDragEventHandler ItemDrag;

		private void IconView_MouseUp(object sender, MouseEventArgs e)
		{
			// A plain left click on a selected item that never became a drag narrows the selection
			// to that item. A finished rubber band is erased with one extra pixel around it for
			// its border.
			if (mDragState == DragStates.DragHysterisis
				&& e.Button == MouseButtons.Left)
			{
				if (IndexIsSelected(mClickedIndex) 
					&& ((ModifierKeys & (Keys.Shift | Keys.Control)) == 0))
				{
					mSelectedItems.Clear();
					SelectIndex(mClickedIndex);
					Invalidate();
				}
			}
			else if (mDragState == DragStates.SelectingRectangle)
				Invalidate(Rectangle.Inflate(RectScrolledToView(mSelectionRect), 1, 1));
			mDragState = DragStates.NotDragging;
		}

		#endregion

		#region Misc

		private enum DragStates { NotDragging, SelectingRectangle, DragHysterisis };
		#endregion

		#region Public Misc
		public int SelectionLength
		{
			get { return mSelectedItems.Count; }
		}

		/// <summary>
		/// Order follows the hashtable's enumeration, not selection order or index order.
		/// </summary>
		public int[] SelectedIndices
		{
			get
			{
				int[] ret = new int[mSelectedItems.Count];
				mSelectedItems.Values.CopyTo(ret, 0);
				return ret;
			}
		}

		/// <summary>
		/// Neither repaints nor raises SelectedIndexChanged; resetting mOverIndex makes the next
		/// hover set the tooltip again.
		/// </summary>
		public override void ClearSelection()
		{
			mOverIndex = -1;
			mSelectedItems.Clear();
		}

		/// <summary>
		/// Returns whichever selected index the hashtable yields first, which with several selected
		/// need not be the lowest or the last clicked; -1 when empty.
		/// </summary>
		public int SelectedIndex
		{
			// Simulate ListView-style selection management
			get 
			{
				foreach (int i in mSelectedItems.Values)
					return i;
				return -1;
			}
			// Replaces the selection with value, or clears it for -1, and notifies.
			set 
			{
				mSelectedItems.Clear();
				SelectOne(value, true);
				Invalidate();
			}
		}
		#endregion

		#region Empty datasource (design time)
		/// <summary>
		/// The view's own empty datasource, used when none is given; with no items, the null from
		/// IconImage is never drawn.
		/// </summary>
		public int IconCount() { return 0; }
		public Bitmap IconImage(int index) { return null; }
		public bool IconIsHighlighted(int index) { return false; }
		public string IconCaption(int index) { return ""; }
		public bool IconIsMissing(int index) { return true; }
		public string ImagePath(int index) { return null; }
		public void SetIconCaption(int index, string caption) {}
		public bool CanEditCaption(int index) { return false; }
		public string Tip(int index) { return ""; }
		#endregion
	}

	/// <summary>
	/// Items holds the selected indices as boxed ints in hashtable order; Button is the button
	/// reported by the move that started the drag.
	/// </summary>
	public class IconViewItemDragEventArgs : EventArgs
	{
		private ArrayList			mItems;
		private MouseButtons		mButton;
		public IconViewItemDragEventArgs(ArrayList items, MouseButtons button)
		{
			mItems = items;
			mButton = button;
		}

		public ArrayList Items { get { return mItems; } }
		public MouseButtons Button { get { return mButton; } }
	}
}
