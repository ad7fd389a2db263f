/*
 * Hosts three views of one album (an icon grid, a filmstrip and an invitation panel) and shows
 * only the one held in mCurrentView, swapping them through DisplayMode and carrying the selection
 * across. Assigning Album sends the album either to the invitation panel, when the local user is
 * an invitee, or to the current view's Datasource, and then refreshes the offline or empty
 * background. Drag, drop, paste and delete events from both icon lists go to shared handlers that
 * pass files to MainWindow.AlbumManager. Caption and selection changes are raised again as this
 * control's own events. Printing lays icons out in a grid page by page, and printIndex and
 * mMorePages carry the position from one PrintPage call to the next.
 */
#define TRACE

namespace velvetia.client
{
	using bedrock.util;
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using jabber;
	using jabber.protocol;
	using jabber.protocol.client;
	using jabber.protocol.iq;
	using jabber.connection;
	using jabber.client;
	using System.Drawing.Drawing2D;
	using System.Drawing.Printing;
	using System.Drawing.Imaging;
	using velvetia.util;
	using System.Diagnostics;
	using velvetia.protocol;


	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/GalleryView.cs,v 1.40 2003/05/17 01:26:04 devuser Exp $")]
	public class AlbumView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// mMode starts as none while mCurrentView starts as iconView, so the first assignment of
		/// icons still runs the full switch in DisplayMode.
		/// </summary>
		public enum DisplayModes
		{
			none,
			icons,
			filmstrip,
			invitation
		}

		/// <summary>
		/// Raised with the album, not the icon view, as the sender, together with the icon's index.
		/// </summary>
		public event IconView.IconViewCaptionChangedEventHandler LocalCaptionChanged;
		public event EventHandler IconViewSelectedIndexChanged;

		private DisplayModes mMode = DisplayModes.none;
		private IconView iconView;
		private FilmstripView filmstripView;
		private InvitationControl invitationControl;

		private AlbumElement mAlbum;
		private System.Drawing.Printing.PrintDocument mPrintDocument = new System.Drawing.Printing.PrintDocument();
		private System.Drawing.Printing.PageSettings mPageSettings = new System.Drawing.Printing.PageSettings();
		private System.Drawing.Printing.PrinterSettings mPrinterSettings = new System.Drawing.Printing.PrinterSettings();
		private AlbumViewType mCurrentView;
		/// <summary>
		/// Index of the next album icon to print. It survives between PrintPage calls so that each
		/// page continues where the last one stopped.
		/// </summary>
		private int printIndex = 0;
		/// <summary>
		/// Cell side in print page units (hundredths of an inch), so each icon is fitted into a
		/// 1.28-inch square.
		/// </summary>
		private int printIconSize = 128;
		private bool mMorePages = false;

		public AlbumView()
		{
			this.InitializeComponent();

			//Drag and drop onto the filmstrip icons
			filmstripView.Icons.DragEnter += new DragEventHandler(iconView_DragEnter);
			// DragOver reuses the DragEnter handler, so the allowed effect is worked out again on
			// every mouse move.
			filmstripView.Icons.DragOver += new DragEventHandler(iconView_DragEnter);
			filmstripView.Icons.DragDrop += new DragEventHandler(iconView_DragDrop);
			
			//Double-clicking opens the picturewindow
			filmstripView.Icons.DoubleClick += new EventHandler(iconView_DoubleClick);
			filmstripView.PictureView.DoubleClick += new EventHandler(picture_DoubleClick);

			//Dragging, caption and selection changes of the icons
			filmstripView.Icons.ItemDrag += new IconView.IconViewItemDragEventHandler(iconView_ItemDrag);
			filmstripView.Icons.LocalCaptionChanged += new IconView.IconViewCaptionChangedEventHandler(iconView_LocalCaptionChanged);
			filmstripView.Icons.SelectedIndexChanged += new EventHandler(iconView_SelectedIndexChanged);

			// The icon view's other events are wired in InitializeComponent; only its selection
			// change is added here.
			iconView.SelectedIndexChanged += new EventHandler(iconView_SelectedIndexChanged);

			//set up paste/delete handler method for both views
			filmstripView.Icons.PasteEventHandler = new EventHandler(PasteClipboardImage);
			filmstripView.Icons.DeleteEventHandler = new EventHandler(DeleteSelectedIcons);
			iconView.PasteEventHandler = new EventHandler(PasteClipboardImage);
			iconView.DeleteEventHandler = new EventHandler(DeleteSelectedIcons);

			//set view docking modes
			invitationControl.Dock = DockStyle.Fill;
			iconView.Dock = DockStyle.Fill;
			filmstripView.Dock = DockStyle.Fill;

			// The icon view starts visible, but mMode stays none until DisplayMode is set.
			invitationControl.Hide();
			this.mCurrentView = this.iconView;
			this.filmstripView.Hide();

			this.mPrintDocument.PrintPage += new PrintPageEventHandler(this.printDocument_PrintPage);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
				components.Dispose();
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.iconView = new IconView();
			this.filmstripView = new FilmstripView();
			this.invitationControl = new InvitationControl();
			this.SuspendLayout();
			// 
			// iconView
			// 
			this.iconView.AllowDrop = true;
			this.iconView.AutoScroll = true;
			this.iconView.AutoScrollMinSize = new System.Drawing.Size(175, 288);
			this.iconView.BackColor = System.Drawing.SystemColors.Window;
			this.iconView.Datasource = this.iconView;
			this.iconView.HGap = 16;
			this.iconView.IconSize = 64;
			this.iconView.Location = new System.Drawing.Point(16, 16);
			this.iconView.Name = "iconView";
			this.iconView.SelectedIndex = -1;
			this.iconView.Size = new System.Drawing.Size(192, 288);
			this.iconView.TabIndex = 0;
			this.iconView.TopGap = 12;
			this.iconView.VGap = 18;
			this.iconView.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.iconView_GiveFeedback);
			this.iconView.DragEnter += new System.Windows.Forms.DragEventHandler(this.iconView_DragEnter);
			this.iconView.DragOver += new System.Windows.Forms.DragEventHandler(this.iconView_DragEnter);
			this.iconView.DragDrop += new System.Windows.Forms.DragEventHandler(this.iconView_DragDrop);
			this.iconView.DoubleClick += new System.EventHandler(this.iconView_DoubleClick);
			this.iconView.ItemDrag += new IconView.IconViewItemDragEventHandler(this.iconView_ItemDrag);
			this.iconView.LocalCaptionChanged += new IconView.IconViewCaptionChangedEventHandler(this.iconView_LocalCaptionChanged);
			//
			// filmstripView
			//
			this.filmstripView.Location = new System.Drawing.Point(216, 16);
			this.filmstripView.Name = "filmstripView";
			this.filmstripView.TabIndex = 9;
			this.filmstripView.Size = new System.Drawing.Size(208, 288);
			// 
			// invitationControl
			// 
			this.invitationControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.invitationControl.ForeColor = System.Drawing.SystemColors.ControlText;
			this.invitationControl.Album = null;
			this.invitationControl.Location = new System.Drawing.Point(432, 16);
			this.invitationControl.Name = "invitationControl";
			this.invitationControl.Size = new System.Drawing.Size(288, 288);
			this.invitationControl.TabIndex = 10;
			//
			// AlbumView
			//
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.invitationControl, this.filmstripView, this.iconView });
			this.Name = "AlbumView";
			this.Size = new System.Drawing.Size(736, 320);
			this.ResumeLayout(false);
		}
		#endregion


		/// <summary>
		/// Set the background image of the current view based on current state.
		/// </summary>
		public void UpdateEmptyBackgrounds()
		{
			// Only the current view is changed. A view shown later keeps whatever background it
			// had until this runs again.
			this.mCurrentView.BackgroundImage =
				(this.mAlbum == null) ? IO.ResourceBitmapNamed("img.Offline.png") :
				(this.mAlbum.IconCount() == 0) ? IO.ResourceBitmapNamed("img.emptyalbum.png") : null;
		}

		public AlbumElement Album
		{
			set
			{
				// Assigning the same album again does nothing, including no redraw.
				if (this.mAlbum != value)
				{
					this.mAlbum = value;
					// For an invitee, only the invitation panel gets the album, and the current
					// view's Datasource keeps its old value. Showing the panel still needs
					// DisplayMode to be set to invitation.
					if (this.mAlbum != null && this.mAlbum.isInvitee(IO.MyUsername))
					{
						invitationControl.Album = value;
						invitationControl.Text = "You have been invited to join an album named \"" + mAlbum.AlbumName + "\" by " + mAlbum.Owner;
					}
					else
						this.mCurrentView.Datasource = value;
					UpdateEmptyBackgrounds();
					this.mCurrentView.Invalidate();
				}
			}
			get
			{
				return this.mAlbum;
			}
		}

		private void iconView_DoubleClick(object sender, System.EventArgs e)
		{
			int index = ((IconView)sender).SelectedIndex;
			((IconView)sender).RemoveTooltip();
			// SelectedIndex is -1 when nothing is selected, so a double-click on empty space does
			// nothing.
			if(index != -1)
			{
				FileElement file = (FileElement)this.Album.FilesArray[index];
				// An entry with no icon is opened with its associated program through
				// Process.Start, and only once the file is complete. Any other entry opens a
				// PictureWindow.
				if(this.Album.IconIsMissing(index))
				{
					if(file.IsComplete)
						Process.Start(file.FullPath);
				}
				else
				{
					PictureWindow window = PictureWindow.GetWindow(this.Album, file, true);
					window.AlbumIndex = index;
					window.Show();
					window.BringToFront();
				}
			}
		}

		private void picture_DoubleClick(object sender, EventArgs e)
		{
			int index = this.filmstripView.Icons.SelectedIndex;
			filmstripView.Icons.RemoveTooltip();
			if (index != -1)
			{
				FileElement file = (FileElement)this.Album.FilesArray[index];
				if(this.Album.IconIsMissing(index))
				{
					if(file.IsComplete)
						Process.Start(file.FullPath);
				}
				else
				{
					PictureWindow window = PictureWindow.GetWindow(this.Album, file, true);
					window.Show();
					window.BringToFront();
				}
			}
		}

		private bool FromDifferentView(DragEventArgs e)
		{
			// Drags started in iconView_ItemDrag carry this control's hash code. A drag without
			// that key, such as one from the file system, or one carrying another instance's code
			// counts as different, so icons cannot be dropped back onto their own album.
			return !e.Data.GetDataPresent("SourceHashCode") || (this.GetHashCode() != (int)e.Data.GetData("SourceHashCode"));
		}

		private void iconView_DragEnter(object sender, DragEventArgs e)
		{
			//Recognized drag sources: file system, browsers, a different view
			if (FromDifferentView(e) && MainWindow.Instance.YouCanAddFilesTo(this.Album))
				if(e.Data.GetDataPresent(DataFormats.FileDrop, false) || e.Data.GetDataPresent("FileGroupDescriptor", false))
					e.Effect = DragDropEffects.Copy;
		}

		private void iconView_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			e.UseDefaultCursors = false;
		}

		private void iconView_DragDrop(object sender, DragEventArgs e)
		{
			string[] files;
			//check if data got from the filesystem
			if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
				files = (string[])e.Data.GetData(DataFormats.FileDrop);
			else
			{
				//if not got it from e.g: Drag and Drop from IE
				MemoryStream mstream = (MemoryStream)e.Data.GetData("FileContents");
				if (mstream == null)
					return;
				System.Drawing.Bitmap img = null;
				try
				{
					img = new Bitmap(mstream);
				}
				catch
				{
					mstream.Close();
					return;
				}
				
				//Hack: images from IE have the wrong pixelformat and therefore need to be redrawn
				BinaryReader reader = new BinaryReader((MemoryStream)e.Data.GetData("FileGroupDescriptor"));
				int foo = reader.ReadInt32();
				uint dwFlags = reader.ReadUInt32();
				ulong clsid1 = reader.ReadUInt64();
				ulong clsid2 = reader.ReadUInt64();
				uint sizel = reader.ReadUInt32();
				uint sizeh = reader.ReadUInt32();
				int pointl = reader.ReadInt32();
				int pointr = reader.ReadInt32();
				uint dwFileAttributes = reader.ReadUInt32();
				ulong ftCreationTime = reader.ReadUInt64();
				ulong ftLastAccessTime = reader.ReadUInt64();
				ulong ftLastWriteTime = reader.ReadUInt64();
				uint szFileSizeHigh = reader.ReadUInt32();
				uint szFileSizeLow = reader.ReadUInt32();
				byte[] szFileName = reader.ReadBytes(256);
				reader.Close();
				unsafe
				{
					String filename;
					fixed(byte* p_szFileName = &szFileName[0])
					{
						// Reads bytes up to the first zero byte as a string in the system's
						// default code page.
						filename = new String((sbyte*)p_szFileName);
					}
					//create bitmap the right way
					Bitmap correctBitmap = new Bitmap(img.Width, img.Height,PixelFormat.Format24bppRgb);
					using (Graphics g = Graphics.FromImage(correctBitmap))
					{
						g.SmoothingMode = SmoothingMode.HighQuality;
						g.DrawImage(img, 0, 0, img.Width, img.Height);
						img.Dispose();
						// The bitmap read from the stream needs it open until it is drawn.
						mstream.Close();
					}
					img = correctBitmap;

					//save image as temporary file
					String name = Path.GetFileName(filename);
					// GetFileName drops any directory part. Together with this check, the combined
					// path names a file directly in the temp folder.
					if (name.Length == 0 || name == "." || name == "..")
						return;
					String path = Path.Combine(Path.GetTempPath(),name);
					try
					{
						img.Save(path);
					}
					catch(Exception ex)
					{
						System.Diagnostics.Debug.WriteLine("drag drop bitmap save failed... " + ex);
						return;
					}
					files = new String[]{path};
				}
			}
			// Both branches reach this point with an array of local paths.
			MainWindow.AlbumManager.AddFilesToAlbum(files, this.Album);
            MainWindow.Instance.ShowDetailsFor(this.Album);
		}

		private void iconView_ItemDrag(object source, IconViewItemDragEventArgs args)
		{
			// Builds a FileDrop of full paths so that other views and the file system can accept
			// it, and tags it with this control's hash code so its own DragEnter refuses it.
			String[] CrossViewData = new String[args.Items.Count];
			int index = 0;
			IconView source_view;
			// Removes the tooltip from whichever icon list is showing.
			if(this.mCurrentView == iconView)
				source_view = iconView;
			else
				source_view = filmstripView.iconView;
			source_view.RemoveTooltip();
			foreach (int item in args.Items)
			{
				FileElement file = Album.GetFileAtIndex(item);
				CrossViewData[index++] = file.FullPath;
			}
			DataObject data = new DataObject();
			data.SetData(DataFormats.FileDrop, CrossViewData);
			data.SetData("SourceHashCode", GetHashCode());
			DragDropEffects e = DoDragDrop(data, DragDropEffects.Copy);
		}

		public void UpdateCaption(FileElement file)
		{
			PictureWindow window = PictureWindow.GetWindow(Album, file, false);
			// Only a window that GetWindow returns is retitled; a null result is skipped.
			if(window != null)
				window.Text = file.Caption;
		}
		
		private void iconView_LocalCaptionChanged(object sender, int index)
		{
			FileElement file = this.Album.GetFileAtIndex(index);
			UpdateCaption(file);
			// The sender is swapped for the album so that listeners know which album changed.
			if (this.LocalCaptionChanged != null)
				this.LocalCaptionChanged(this.Album, index);
		}

		private void iconView_SelectedIndexChanged(object sender, System.EventArgs args)
		{
			if (this.IconViewSelectedIndexChanged != null)
				this.IconViewSelectedIndexChanged(sender, args);
		}

        public void PasteClipboardImage(object sender, System.EventArgs e)
		{
			IDataObject data = Clipboard.GetDataObject();
			// Clipboard contents that are not a bitmap are ignored.
			if (data.GetDataPresent(typeof(Bitmap)))
			{
				Bitmap b = (Bitmap)data.GetData(typeof(Bitmap));
				MainWindow.AlbumManager.AddBitmapToAlbum(this.Album, b);
			}
		}

		public void ScollToStartPosition()
		{
			// Only the icon view is scrolled; the filmstrip keeps its position.
			if (this.mCurrentView == this.iconView)
				this.iconView.AutoScrollPosition = Point.Empty;
		}

		//Called by AlbumsManager when AlbumElement.Files list has been updated
		public void AlbumsManager_FilesChanged(AlbumElement album, System.Collections.ArrayList files)
		{
            // The arguments are not read. The method refreshes the background and repaints the
            // current view together with its children.
            this.UpdateEmptyBackgrounds();
            this.mCurrentView.Invalidate(true);
		}

		private void DeleteSelectedIcons(object sender, System.EventArgs args)
		{
			// This is registered as DeleteEventHandler on both lists, so the sender is whichever
			// list asked for the delete.
			IconView view = (IconView)sender;
			int[] selected = view.SelectedIndices;
			int delete_count = selected.Length;
			//Don't delete 0 icons...its a waste and we don't want to send 0 delete messages accidentally
			if(delete_count == 0)
				return;
							
			// The prompt is skipped once the registry flag is set. OK deletes and sets the flag,
			// Yes deletes this time only, and any other result cancels. For example, 3 selected
			// icons give "these 3 files?".
			if (IO.GetRegBool("DeleteWithoutPrompting") == false)
			{
				DeletePictureDialog dp = new DeletePictureDialog("Are you sure you want to delete " +
					((delete_count > 1) ? "these "+delete_count+" files?" : "this file?"));
				DialogResult result = dp.ShowDialog();
				if(result == DialogResult.OK)
					IO.SetReg("DeleteWithoutPrompting", true);
				else if(result != DialogResult.Yes)
					return;
			}
			// The file elements are collected before DeleteIcons, while the selected indices still
			// refer to them.
			ArrayList deletedFiles = new ArrayList(delete_count);
			foreach(int index in selected)
				deletedFiles.Add(Album.GetFileAtIndex(index));
			this.Album.DeleteIcons(selected);
			view.DeselectAll();
			MainWindow.AlbumManager.ChangeLocalFiles(this.Album, deletedFiles);
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{
			switch(keyData)
			{
				// Enter, Left and Right also go to the current view. Every key, these included,
				// then goes on to the base handling.
				case Keys.Enter:
				case Keys.Left:
				case Keys.Right:
					this.mCurrentView.ProcessKey(keyData);
					break;
				case Keys.Up:
					break;
				default:
					break;
			}
			return base.ProcessDialogKey (keyData);
		}

		public void ProcessKey(Keys keyData)
		{
			// Lets other controls push a key into the same routing.
			this.ProcessDialogKey(keyData);
		}
		
        public void inviteUserMenuItem_Click(object sender, System.EventArgs e)
		{
			// Only the album's owner may invite; anyone else gets a message naming the owner.
			if(this.Album.Owner.Equals(IO.MyUsername))
			{
				InviteUserForm inviteUserForm = new InviteUserForm(this.Album, MainWindow.Instance.Roster);
				inviteUserForm.ShowDialog();
			}
			else
				MessageBox.Show("You don't own: "+this.Album.AlbumName+" "+this.Album.Owner+" does.");
		}
		
		private void LeftAlbumCallback(object sender, IQ i, object data)
		{
			AlbumElement album = data as AlbumElement;
			MainWindow.AlbumManager.LeaveAlbum(album);
		}
		
        public void leaveAlbumMenuItem_Click(object sender, System.EventArgs e)
		{
			AlbumIQ leave = AlbumIQ.LeaveIQ(MainWindow.JabberClient, this.Album.Owner, this.Album.AlbumName);
			// The album is passed as callback state, so LeftAlbumCallback leaves the album clicked
			// even if Album has changed by the time the reply arrives.
			MainWindow.JabberClient.Tracker.BeginIQ(leave, new jabber.connection.IqCB(LeftAlbumCallback), this.Album);
		}
		
        public void addCommentAlbumMenuItem_Click(object sender, System.EventArgs e)
		{
			PresenceStatus status = MainWindow.Instance.PresenceStatusFor(this.Album.Owner);
			CommentEditorForm commentForm = new CommentEditorForm("Your Comment on "+status.FirstName+" "+status.LastName+"'s \""+this.Album.AlbumName+"\" album.", this.Album.MyComment);
			// A comment is sent only on OK and only when its text differs from the current one.
			if(commentForm.ShowDialog() == DialogResult.OK && !commentForm.Comment.Equals(this.Album.MyComment))
			{
				MainWindow.AlbumManager.SetComment(this.Album, commentForm.Comment);
			}
		}

		void printDocument_PrintPage(object sender, PrintPageEventArgs e)
		{
			Graphics g = e.Graphics;
			Bitmap footer = IO.ResourceBitmapNamed("img.footer.png");

			// 72 units at the bottom are kept free of icons; the footer is drawn 45 units above
			// the bottom margin. Example: margins of 650x900 give a 650x828 grid area.
			Rectangle drawRectangle = new Rectangle(e.MarginBounds.X, e.MarginBounds.Y,
				e.MarginBounds.Width, e.MarginBounds.Height - 72);

			// Example: 650/128 gives 5 columns, and (650-640)/4 gives 2 units of gap. For rows,
			// 828/128 gives 6 rows with (828-768)/5 = 12 units between them.
			int numberColumns =
				(int)((float)drawRectangle.Width/
				(float)this.printIconSize);

			// Any leftover width is spread over the gaps between columns; one column has no gap.
			int horizontalSpace = 
				(int)((float)(drawRectangle.Width - numberColumns*
				this.printIconSize)/
				(float)Math.Max(numberColumns - 1, 1));

			int numberRows =
				(int)((float)drawRectangle.Height/
				(float)this.printIconSize);

			int verticalSpace =
				(int)((float)(drawRectangle.Height
				- numberRows*this.printIconSize)/
				(float)Math.Max(numberRows - 1, 1));

			// At the first page of a job, printing starts over at icon 0.
			if(!mMorePages)
				this.printIndex = 0;

			// Steps one cell plus one gap at a time, for numberRows rows of numberColumns cells.
			for(int y = e.MarginBounds.Top;
				y <= e.MarginBounds.Top + (numberRows - 1)*
				(this.printIconSize + verticalSpace);
				y += this.printIconSize + verticalSpace)
			{
				for(int x = e.MarginBounds.Left;
					x <= e.MarginBounds.Left + (numberColumns - 1)*
					(this.printIconSize + horizontalSpace);
					x += this.printIconSize + horizontalSpace)
				{
					// An empty album has nothing to draw.
					if(this.printIndex >= this.mAlbum.IconCount())
						break;
					Bitmap bitmap = this.mAlbum.IconImage(this.printIndex++);
					Rectangle fillRect = new Rectangle(x, y, this.printIconSize,
						this.printIconSize);
					// Each icon is fitted and centred inside its square cell.
					g.DrawImage(bitmap, Geometry.FitSizeCenteredIn(new Size(bitmap.Width, bitmap.Height), fillRect));

					if(this.printIndex >= this.mAlbum.IconCount())
						break;
				}
				
				if(this.printIndex >= this.mAlbum.IconCount())
					break;
			}
			e.HasMorePages = (printIndex < this.mAlbum.IconCount());
			// Remembered so that the next PrintPage call continues. After the last page it is
			// false, so the next job restarts at 0.
			this.mMorePages = e.HasMorePages;
			// The footer is drawn on every page.
			g.DrawImage(footer, e.MarginBounds.Left, e.MarginBounds.Bottom - 45);
		}

		public void print_Click(object sender, EventArgs e)
		{
			int[] selected = null;
			// Only the icon and filmstrip modes pass a selection; in other modes PrintForm gets
			// null.
			switch(DisplayMode)
			{
				case DisplayModes.icons : selected = this.iconView.SelectedIndices; break;
				case DisplayModes.filmstrip : selected = this.filmstripView.SelectedIndices; break;
			}
			PrintForm print = new PrintForm(this.mAlbum, selected);
			print.Show();
		}

		public void printPreviewMenuItem_Click(object sender, EventArgs e)
		{
			// The preview uses the same PageSettings object that the page setup dialog edits, so
			// setup changes carry over.
			this.mPrintDocument.DefaultPageSettings = this.mPageSettings;
			PrintPreviewDialog dialog = new PrintPreviewDialog();
			dialog.Document = this.mPrintDocument;
			dialog.ShowDialog();
		}

		public void printPageSetupMenuItem_Click(object sender, EventArgs e)
		{
			PageSetupDialog dialog = new PageSetupDialog();
			// The dialog edits the shared settings objects in place.
			dialog.PageSettings = this.mPageSettings;
			dialog.PrinterSettings = this.mPrinterSettings;
			dialog.AllowMargins = true;
			dialog.AllowOrientation = true;
			dialog.AllowPaper = true;
			dialog.ShowDialog();
		}

		public int IconSize
		{
			set
			{
			   // Only the icon view's size is changed; the filmstrip is left as it is.
			   this.iconView.IconSize = value;
		    }
		}

		// What view to display: icon- or filmstripview. This removes one view and replaces it with the other one.
		[Category("Appearance"),
		Description("Show as Icons or Filmstrip or Invitation."),
		DefaultValue(32) ]
		public DisplayModes DisplayMode
		{
			get
			{
				return mMode;
			}
			set
			{
				if (mMode != value)
				{
					//remember old view
					DisplayModes oldMode = mMode;

					// The view being left is hidden before mCurrentView is reassigned.
					if(mCurrentView != null)
						mCurrentView.Hide();

					this.mMode = value;
					int[] selectedItems=null;

					switch(value)
					{
						case DisplayModes.icons:
							// The selection is read from the filmstrip whatever oldMode was.
							selectedItems = this.filmstripView.SelectedIndices;
							this.mCurrentView = this.iconView;
							MainWindow.Instance.ShowZoom = true;
							MainWindow.Instance.DisplayModeChangeEnabled = true;
							break;
						case DisplayModes.filmstrip :
							selectedItems = this.iconView.SelectedIndices;
							this.mCurrentView = this.filmstripView;
							MainWindow.Instance.ShowZoom = false;
							MainWindow.Instance.DisplayModeChangeEnabled = true;
							break;
						case DisplayModes.invitation :
							// An empty selection means nothing is carried into the invitation
							// panel.
							selectedItems = new int[]{};
							this.mCurrentView = this.invitationControl;
							MainWindow.Instance.ShowZoom = false;
							MainWindow.Instance.DisplayModeChangeEnabled = false;
							break;
					}
					// The album is set again on each switch, so the newly shown view reflects the
					// current album.
					this.mCurrentView.Datasource = this.mAlbum;
					this.mCurrentView.Show();
					this.mCurrentView.Invalidate();
					
					// Move over selection from previous mode to new mode
					if(selectedItems != null && selectedItems.Length > 0)
					{
						this.mCurrentView.ClearSelection();
						int lowestNum = -1;
						foreach (int number in selectedItems)
						{
							// Tracks the smallest selected index. Example: {7,3,5} gives 7, then
							// 3, then 3.
							lowestNum = (lowestNum < 0) ? number : ((number < lowestNum) ? number : lowestNum);
							this.mCurrentView.SelectIndex(number);
						}
						// Only when moving from icons to filmstrip is the lowest selected picture
						// shown in the large area.
						if((this.mCurrentView == this.filmstripView) && (oldMode == DisplayModes.icons) && (lowestNum >= 0))
							this.filmstripView.DisplayPicture(lowestNum);
					}
				}
			}
		}
	}
}
