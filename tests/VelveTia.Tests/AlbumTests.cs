/*
 * Exercises the client's album features through its forms and managers: creating and sorting
 * albums, adding, copying and dropping pictures, editing and filtering a picture in its window,
 * captions, comments and deletion, wallpaper and screen saver, slide show and printing. Most tests
 * start from NewAlbum, so each works as a freshly signed-on user whose list also holds a Welcome
 * album, as the sort test's expected order shows. Pictures come from Picture, which draws a
 * single-colour bitmap of a chosen size into a new temp folder. Results are checked both in the
 * controls and on disk: Albums.xml, the album's files list, the stored pictures' sizes and
 * registry values. Some shared settings, such as the static AlbumManager.mShareFullSizeImages and
 * GLScreenSaver, are put back after use.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;
using velvetia.client;
using velvetia.protocol;
using velvetia.util;

namespace velvetia.tests
{
	public class AlbumTests
	{
		/// <summary>Signs a new user on and creates an album.</summary>
		static AlbumElement NewAlbum(string name)
		{
			Ui.SignOn(Ui.NewUser("alb"));
			return CreateAlbum(name);
		}

		/// <summary>Creates an album of the signed-on user's, as the New Album dialog does.</summary>
		internal static AlbumElement CreateAlbum(string name)
		{
			Ui.Do(() => MainWindow.AlbumManager.CreateNewAlbum(name, false, (created, a) => { }));
			// The creation callback is left empty; the test instead waits until the manager lists
			// the album under its key, the own username, a slash and the name (user u and name
			// Trip give "u/Trip"), and then returns that entry.
			Ui.WaitFor("the album " + name, () => MainWindow.AlbumManager[IO.MyUsername + "/" + name] != null);
			return Ui.Run(() => MainWindow.AlbumManager[IO.MyUsername + "/" + name]);
		}

		internal static string Picture(string name, int w, int h, Color colour)
		{
			// A fresh folder per call lets callers reuse a name such as a.jpg for several pictures
			// without one overwriting another; the file keeps exactly the name given, which the
			// tests later look for in the album.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			using (Bitmap b = new Bitmap(w, h))
			{
				Graphics.FromImage(b).Clear(colour);
				// The extension picks the format: a name ending in .png is saved as PNG and any
				// other as JPEG, so small.png below is a real PNG.
				b.Save(path, name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
			}
			return path;
		}

		/// <summary>Opens the album's picture at that index in its window, as a double-click does.</summary>
		static PictureWindow OpenPicture(AlbumElement album, int index)
		{
			return Ui.Run(() =>
			{
				PictureWindow w = PictureWindow.GetWindow(album, album.GetFileAtIndex(index), true);
				w.AlbumIndex = index;
				w.Show();
				return w;
			});
		}

		static Size SizeOf(string path)
		{
			// The bitmap is disposed before returning, so the file is not left open; several tests
			// measure a file and then save over it or read it again.
			using (Bitmap b = new Bitmap(path))
				return b.Size;
		}

		[Fact]
		public void NewAlbumAndTheWizardCreateAlbumsAndRefuseATakenName()
		{
			string user = Ui.NewUser("new");
			MainWindow main = Ui.Field<MainWindow>(Ui.SignOn(user), "mMainWindow");
			// The name is typed as "Trip " with a trailing space, and the wait below only succeeds
			// for the key ending "/Trip", so the space must be dropped; the same wait also needs
			// the new album to be the one previewed.
			Ui.Answer("NewAlbum", d => { Ui.Field<TextBox>(d, "albumName").Text = "Trip "; Ui.Click(d, "okButton"); });
			Ui.Click(main, "newAlbumMenuItem");
			Ui.WaitFor("the new album", () => MainWindow.AlbumManager[user + "/Trip"] != null && Ui.Field(main, "mPreviewAlbum") == MainWindow.AlbumManager[user + "/Trip"]);
			// Albums.xml on disk must already hold the name, so the album was saved and not only
			// listed.
			Assert.Contains("name=\"Trip\"", File.ReadAllText(Path.Combine(IO.AppRootDir, "Albums.xml")));

			string refusal = null;
			// Both answers are set up before the wizard is opened; the refusal text is taken from
			// the message box's msgbox_text field, and the box is closed with OK.
			Ui.Answer("MessageBoxForm", b => { refusal = Ui.Field<string>(b, "msgbox_text"); b.DialogResult = DialogResult.OK; });
			Ui.Answer("WizardForm", d => { Ui.Field<TextBox>(d, "albumName").Text = "Trip"; Ui.Click(d, "okButton"); });
			Ui.Click(main, "wizardMenuItem");
			Ui.WaitFor("the refusal", () => refusal != null);
			Assert.Contains("already exists", refusal);
		}

		[Fact]
		public void BrowsesSortedAlbumsWithDetailsCommentsFilmStripAndZoom()
		{
			AlbumElement album = NewAlbum("Zebra");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.Red), Picture("b.jpg", 30, 40, Color.Blue) }, album));
			Ui.Do(() => { MainWindow.UsersManager[IO.MyUsername].FirstName = "Ann & <Co>"; MainWindow.AlbumManager.SetComment(album, "Stripes"); });
			MainWindow main = MainWindow.Instance;
			ListView albums = Ui.Field<ListView>(main, "albumList");
			Func<string> order = () => Ui.Run(() =>
			{
				string names = "";
				foreach (ListViewItem item in albums.Items)
					names += ((AlbumElement)item.Tag).AlbumName + " ";
				return names;
			});
			// Column 1 is clicked twice: the first click must put Welcome before Zebra and the
			// second must reverse them. Each expected string ends with a space because order
			// appends one after every name.
			Ui.Do(() => Ui.Call(albums, "OnColumnClick", new ColumnClickEventArgs(1)));
			Assert.Equal("Welcome Zebra ", order());
			Ui.Do(() => Ui.Call(albums, "OnColumnClick", new ColumnClickEventArgs(1)));
			Assert.Equal("Zebra Welcome ", order());

			Ui.Do(() => main.SelectAlbum(album));
			// A comment shows its author's name, whatever characters it holds.
			Assert.Contains("Ann & <Co> ", Ui.Run(() => Ui.Field<RichTextBox>(main, "commentsRichTextBox").Text));
			Assert.Contains("Stripes", Ui.Run(() => Ui.Field<RichTextBox>(main, "commentsRichTextBox").Text));
			Assert.Contains("Zebra", Ui.Run(() => Ui.Field<RichTextBox>(main, "detailsRichTextBox").Text));

			AlbumView view = Ui.Field<AlbumView>(main, "albumView");
			FilmstripView strip = Ui.Field<FilmstripView>(view, "filmstripView");
			Ui.Click(main, "viewFilmStripMenuItem");
			Assert.Equal(AlbumView.DisplayModes.filmstrip, Ui.Run(() => view.DisplayMode));
			// Choosing index 1 in the strip must load the album's second file into the strip's own
			// picture view.
			Ui.Do(() => strip.Icons.SelectedIndex = 1);
			Assert.Equal(Ui.Run(() => album.GetFileAtIndex(1).FullPath), Ui.Run(() => strip.PictureView.ImagePath));
			Ui.Click(main, "viewIconsMenuItem");
			Assert.Equal(AlbumView.DisplayModes.icons, Ui.Run(() => view.DisplayMode));

			// The trackbar is set to 100 and its MouseUp handler run with null arguments; the icon
			// view's size and the stored IconZoom must both follow. The default of 0 given to
			// GetRegInt differs from 100, so a value never stored cannot pass.
			Ui.Do(() => { Ui.Field<IPTrackBar>(main, "ipTrackBar").Value = 100; Ui.Call(main, "ipTrackBar_MouseUp", null, null); });
			Assert.Equal(100, Ui.Run(() => Ui.Field<IconView>(view, "iconView").IconSize));
			Assert.Equal(100, IO.GetRegInt("IconZoom", 0));
		}

		[Fact]
		public void AddsPicturesResampledOrFullSizeWithTakenNamesAndTheLimit()
		{
			AlbumElement album = NewAlbum("Pictures");
			string big = Picture("big.jpg", 2000, 1500, Color.Red);
			string png = Picture("small.png", 300, 200, Color.Blue);
			string text = Path.Combine(Path.GetDirectoryName(png), "notes.txt");
			File.WriteAllText(text, "not a picture");
			string mine = Path.Combine(album.Dir, IO.MyUsername);
			// With full-size sharing off and plain files not allowed, the 2000x1500 JPEG must be
			// stored scaled to 1024x768, its 4:3 shape kept (a factor of 0.512 both ways), the
			// 300x200 PNG keeps its size but is stored as small.jpg, and notes.txt is not taken,
			// leaving 2 pictures.
			AlbumManager.mShareFullSizeImages = false;
			IO.SetReg("AllowFiles", false);
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { big, png, text }, album));
			Assert.Equal(new Size(1024, 768), SizeOf(Path.Combine(mine, "big.jpg")));
			Assert.Equal(new Size(300, 200), SizeOf(Path.Combine(mine, "small.jpg")));
			Assert.False(File.Exists(Path.Combine(mine, "notes.txt")));
			Assert.Equal(2, album.FileCount);

			// big.jpg is now a taken name: Keep Both stores the new copy as big1.jpg and brings
			// the count to 3, and Skip next adds nothing, which the count of 3 then confirms.
			Ui.Answer("ReplaceSkipDialog", d => Ui.Click(d, "keepBothButton"));
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { big }, album));
			Assert.True(File.Exists(Path.Combine(mine, "big1.jpg")));
			Ui.Answer("ReplaceSkipDialog", d => Ui.Click(d, "skipButton"));
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { big }, album));
			Assert.Equal(3, album.FileCount);
			// mShareFullSizeImages is static, so it is switched on only around the replacing add
			// and off straight after; with it on the replacement keeps 2000x1500, which is how the
			// size search below finds it among the stored files.
			AlbumManager.mShareFullSizeImages = true;
			Ui.Answer("ReplaceSkipDialog", d => Ui.Click(d, "replaceButton"));
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { big }, album));
			AlbumManager.mShareFullSizeImages = false;
			// The replacement is listed in place of the old picture, under a name of its own.
			Assert.Equal(3, album.FileCount);
			Assert.Null(Ui.Run(() => album.FilesNode.GetFile(IO.MyUsername, "big.jpg")));
			Assert.Contains(new Size(2000, 1500), Ui.Run(() =>
			{
				System.Collections.ArrayList sizes = new System.Collections.ArrayList();
				foreach (FileElement f in album.FilesArray)
					sizes.Add(SizeOf(f.FullPath));
				return sizes.ToArray();
			}));

			// The album already holds 3 pictures, so 43 are offered in all; the count must stop at
			// AlbumManager.MAX_IMAGES, and the files list on disk must still have been written.
			string[] many = new string[40];
			for (int i = 0; i < many.Length; i++)
				many[i] = Picture("p" + i + ".jpg", 8, 8, Color.Green);
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(many, album));
			Assert.Equal(AlbumManager.MAX_IMAGES, album.FileCount);
			Assert.Contains("<file", File.ReadAllText(album.FilesPath));
			// Left from the first icon wraps to the last, and the view scrolls down to its row.
			IconView icons = Ui.Field<IconView>(Ui.Field(MainWindow.Instance, "albumView"), "iconView");
			// An icon size of 100 and a refresh lay the icons out in rows before the selection
			// moves.
			Ui.Do(() => { MainWindow.Instance.SelectAlbum(album); icons.IconSize = 100; icons.Refresh(); icons.SelectedIndex = 0; icons.ProcessKey(Keys.Left); });
			Assert.Equal(AlbumManager.MAX_IMAGES - 1, Ui.Run(() => icons.SelectedIndex));
			// AutoScrollPosition gives the scroll offset as a negative number, so negating Y gives
			// how far the view has scrolled down, which must be more than 0.
			Assert.True(Ui.Run(() => -icons.AutoScrollPosition.Y > 0));
		}

		[Fact]
		public void CopiesAPictureAndTakesDroppedFiles()
		{
			AlbumElement from = NewAlbum("From");
			AlbumElement to = CreateAlbum("To");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.Red) }, from));
			Ui.Do(() => from.SetIconCaption(0, "Red"));
			MainWindow main = MainWindow.Instance;
			AlbumView view = Ui.Field<AlbumView>(main, "albumView");
			IconView icons = Ui.Field<IconView>(view, "iconView");
			// The copy carries the picture and its caption; Mono's X clipboard gives back the caption.
			Assert.Equal("Red", Ui.Run(() =>
			{
				main.SelectAlbum(from);
				icons.SelectIndex(0);
				main.ActiveControl = icons;
				Ui.Call(main, "copyMenuItem_Click", null, null);
				return Clipboard.GetText();
			}));

			// Files dropped on the view go into the album shown; files dropped on a row, into its album.
			DataObject dropped = new DataObject(DataFormats.FileDrop, new string[] { Picture("b.jpg", 40, 30, Color.Blue) });
			Ui.Do(() => main.SelectAlbum(to));
			Ui.Do(() => Ui.Call(view, "iconView_DragDrop", icons, new DragEventArgs(dropped, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy)));
			Assert.Equal(1, to.FileCount);
			ListView albums = Ui.Field<ListView>(main, "albumList");
			// The drop point is in screen coordinates, 5 pixels in from the left of the row for
			// "from" and halfway down it; Point.Empty comes back if no row holds that album.
			Point row = Ui.Run(() =>
			{
				foreach (ListViewItem item in albums.Items)
					if (item.Tag == from)
						return albums.PointToScreen(new Point(item.Bounds.X + 5, item.Bounds.Y + item.Bounds.Height / 2));
				return Point.Empty;
			});
			Ui.Do(() => Ui.Call(main, "albumList_DragDrop", albums, new DragEventArgs(dropped, 0, row.X, row.Y, DragDropEffects.Copy, DragDropEffects.Copy)));
			// The same dropped b.jpg lands in both albums: "to" goes from 0 pictures to 1, and
			// "from", which already held a.jpg, from 1 to 2.
			Assert.Equal(2, from.FileCount);
		}

		[Fact]
		public void ViewsRotatesCropsAndSavesAPicture()
		{
			AlbumElement album = NewAlbum("Edit");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 400, 300, Color.Red), Picture("b.jpg", 200, 100, Color.Blue) }, album));
			FileElement file = Ui.Run(() => album.GetFileAtIndex(0));
			// The icons' menu turns the picture and saves it.
			Size before = SizeOf(file.FullPath);
			Ui.Do(() =>
			{
				MainWindow.Instance.SelectAlbum(album);
				IconView icons = Ui.Field<IconView>(Ui.Field(MainWindow.Instance, "albumView"), "iconView");
				icons.SelectedIndex = album.FilesArray.IndexOf(file);
				Ui.Call(icons, "ContextMenu_RotateLeft", null, EventArgs.Empty);
			});
			// Rotating left from the icons' menu saves the turned picture, so width and height on
			// disk swap, e.g. 400x300 becomes 300x400.
			Assert.Equal(new Size(before.Height, before.Width), SizeOf(file.FullPath));
			PictureWindow window = OpenPicture(album, 0);
			PictureView view = Ui.Field<PictureView>(window, "pictureView");
			Ui.Do(() => window.rotateRightMenuItem_Click(null, null));
			// Turning right in the window must bring the shown image back to the size measured
			// before the first rotation.
			Assert.Equal(before, Ui.Run(() => view.Image.Size));

			// A drag across the middle of the picture selects; crop keeps the selection.
			Ui.Do(() =>
			{
				// The picture's drawn area is read after a refresh, and the drag runs from a
				// quarter to three quarters of it each way, e.g. a 300x400 area at (0,0) gives a
				// drag from (75,100) to (225,300).
				view.Refresh();
				Rectangle shown = Ui.Field<Rectangle>(view, "mImageRect");
				Point from = new Point(shown.X + shown.Width / 4, shown.Y + shown.Height / 4);
				Point to = new Point(shown.X + shown.Width * 3 / 4, shown.Y + shown.Height * 3 / 4);
				Ui.Call(view, "PictureView_MouseDown", view, new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				Ui.Call(view, "PictureView_MouseMove", view, new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
				Ui.Call(view, "PictureView_MouseUp", view, new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
			});
			Rectangle selection = Ui.Run(() => view.SelectionRect);
			Assert.False(selection.IsEmpty);
			Ui.Do(() => window.cropMenuItem_Click(null, null));
			// Crop must leave an image exactly the size of the selection read just before it.
			Assert.Equal(selection.Size, Ui.Run(() => view.Image.Size));

			Ui.Do(() => window.brighterMenuItem_Click(null, null));
			Ui.Do(() => window.savePictureMenuItem_Click(null, null));
			// Brightening and saving writes the cropped picture over the file, and the album's
			// listed FileSize must equal the new length on disk.
			Assert.Equal(selection.Size, SizeOf(file.FullPath));
			Assert.Equal(new FileInfo(file.FullPath).Length, file.FileSize);
			// Resizing keeps the size shown; Save As writes where the dialog says.
			string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
			Ui.Answer("DialogForm", d =>
			{
				object dialog = Ui.Field(d, "owner");
				Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = copy;
				Ui.Call(dialog, "OnClickOpenSaveButton", null, EventArgs.Empty);
			});
			// Actual size and then one zoom-out make the drawn area narrower than the picture;
			// after resizing, Save As must write a file of exactly that drawn size to the path the
			// dialog answer typed in.
			Size resized = Ui.Run(() =>
			{
				window.actualSizeMenuItem_Click(null, null);
				window.zoomOutMenuItem_Click(null, null);
				view.Refresh();
				Size zoomed = Ui.Field<Rectangle>(view, "mImageRect").Size;
				Ui.Call(window, "resizeMenuItem_Click", null, EventArgs.Empty);
				window.saveAsPictureMenuItem_Click(null, null);
				return zoomed;
			});
			Assert.True(resized.Width < selection.Width);
			Assert.Equal(resized, SizeOf(copy));
			// A selection on one picture is not cropped out of the next.
			Ui.Do(() => { view.SelectionRect = new Rectangle(2, 2, 10, 10); Ui.Call(window, "nextPictureMenuItem_Click", null, null); window.cropMenuItem_Click(null, null); });
			Assert.NotEqual(file.FullPath, Ui.Run(() => view.ImagePath));
			Assert.Equal(SizeOf(Ui.Run(() => view.ImagePath)), Ui.Run(() => view.Image.Size));
			// Stepping on passes a picture open in another window, here the only other one.
			string current = Ui.Run(() => view.ImagePath);
			// The second window opens whichever of index 0 and 1 is not the current picture, so
			// with two pictures there is nothing left to step to and the view must keep showing
			// current.
			PictureWindow other = OpenPicture(album, Ui.Run(() => album.GetFileAtIndex(0).FullPath == current ? 1 : 0));
			Ui.Do(() => Ui.Call(window, "nextPictureMenuItem_Click", null, null));
			Assert.Equal(current, Ui.Run(() => view.ImagePath));
			Ui.Do(() => { other.Close(); window.Close(); });
		}

		[Fact]
		public void ZoomsFitsAndRevertsAnEditedPicture()
		{
			AlbumElement album = NewAlbum("Zoom");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 400, 300, Color.Gray) }, album));
			PictureWindow window = OpenPicture(album, 0);
			PictureView view = Ui.Field<PictureView>(window, "pictureView");
			// One zoom-in after actual size must give a zoom of 1.1, compared to three decimal
			// places, and must leave best fit off until it is chosen again.
			Ui.Do(() => { window.actualSizeMenuItem_Click(null, null); window.zoomInMenuItem_Click(null, null); });
			Assert.Equal(1.1f, Ui.Run(() => view.Zoom), 3);
			Assert.False(Ui.Run(() => view.BestFit));
			Ui.Do(() => window.bestFitMenuItem_Click(null, null));
			Assert.True(Ui.Run(() => view.BestFit));

			// Brighter must change the pixel at (10,10), and revert must bring back exactly the
			// colour read before it.
			Color before = Ui.Run(() => view.Image.GetPixel(10, 10));
			Ui.Do(() => window.brighterMenuItem_Click(null, null));
			Assert.NotEqual(before, Ui.Run(() => view.Image.GetPixel(10, 10)));
			Ui.Do(() => window.revertMenuItem_Click(null, null));
			Assert.Equal(before, Ui.Run(() => view.Image.GetPixel(10, 10)));
		}

		[Fact]
		public void FiltersChangeThePictureAsTheirNamesSay()
		{
			AlbumElement album = NewAlbum("Filters");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.FromArgb(200, 60, 60)) }, album));
			PictureWindow window = OpenPicture(album, 0);
			PictureView view = Ui.Field<PictureView>(window, "pictureView");
			// (20,15) is the middle of the 40x30 picture and the first column right of the
			// 20-pixel black band that filteredBeside can paint, so it sits on the edge between
			// black and colour.
			Color c = Ui.Run(() => view.Image.GetPixel(20, 15));
			// The picture is reverted first, and its left half painted black when asked.
			Func<string, bool, Color> filteredBeside = (filter, blackHalf) => Ui.Run(() =>
			{
				window.revertMenuItem_Click(null, null);
				if (blackHalf)
					using (Graphics g = Graphics.FromImage(view.Image))
						g.FillRectangle(Brushes.Black, 0, 0, 20, 30);
				// Filters are called by name through reflection with a null sender and event;
				// GetMethod finds only public methods, so a name that is misspelt or not public
				// gives null and Invoke then throws.
				typeof(PictureWindow).GetMethod(filter).Invoke(window, new object[] { null, null });
				return view.Image.GetPixel(20, 15);
			});
			Func<string, Color> filtered = filter => filteredBeside(filter, false);
			Color inverted = filtered("invertMenuItem_Click");
			// An exact inversion gives 255 minus each channel, so a channel and its original sum
			// to 255 (red near 200 becomes near 55); the range allows 2 either way.
			Assert.InRange(inverted.R + c.R, 253, 257);
			Assert.InRange(inverted.G + c.G, 253, 257);
			Color gray = filtered("grayMenuItem_Click");
			Assert.True(gray.R == gray.G && gray.G == gray.B);
			Color darker = filtered("darkerMenuItem_Click");
			Assert.True(darker.R < c.R && darker.G < c.G);
			Color contrast = filtered("moreContrastMenuItem_Click");
			// For a colour of about (200, 60, 60), more contrast must push the high red up and the
			// low green down.
			Assert.True(contrast.R > c.R && contrast.G < c.G);
			Assert.True(filtered("redeyeMenuItem_Click").R < c.R);
			// A picture of one colour has no edges: it goes dark. Edges runs from its Filter menu item.
			Color edges = Ui.Run(() => { window.revertMenuItem_Click(null, null); Ui.Field<MenuItem>(window, "mainEdgesMenuItem").PerformClick(); return view.Image.GetPixel(20, 15); });
			// The solid colour's channels sum to about 320, so a sum under 60 means the edge
			// filter leaves it close to black.
			Assert.True(edges.R + edges.G + edges.B < 60);
			Color equalized = filtered("equalizeMenuItem_Click");
			// Equalizing must leave red at exactly its old value while raising green.
			Assert.True(equalized.R == c.R && equalized.G > c.G);
			// Beside a black half, blur darkens the colour and paint lights the edge up.
			Assert.InRange(filteredBeside("blurMenuItem_Click", true).R, 1, c.R - 1);
			Assert.True(filteredBeside("paintMenuItem_Click", true).R > c.R);
		}

		[Fact]
		public void CaptionsCommentsAndDeletions()
		{
			AlbumElement album = NewAlbum("Notes");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.Red), Picture("b.jpg", 40, 30, Color.Blue) }, album));
			Ui.Do(() => album.SetIconCaption(0, "Sunset"));
			// The caption is checked in the files list loaded from album.FilesPath, under the
			// picture's own file name, with a caption date no more than a minute old.
			FileElement captioned = ((FilesElement)IO.LoadXmlNode(album.FilesPath)).GetFile(IO.MyUsername, Ui.Run(() => album.GetFileAtIndex(0).Filename));
			Assert.Equal("Sunset", captioned.Caption);
			Assert.True(DateTime.Now - captioned.CaptionDate < TimeSpan.FromMinutes(1));

			Ui.Do(() => MainWindow.AlbumManager.SetComment(album, "Lovely trip"));
			Assert.Equal("Lovely trip", Ui.Run(() => album.GetComment(IO.MyUsername).Body));
			// The comment is listed as a file named Comment.xml under the user, yet FileCount
			// stays at 2, so comments are not counted as pictures.
			Assert.NotNull(Ui.Run(() => album.FilesNode.GetFile(IO.MyUsername, "Comment.xml")));
			Assert.Equal(2, album.FileCount);

			AlbumView view = Ui.Field<AlbumView>(MainWindow.Instance, "albumView");
			IconView icons = Ui.Field<IconView>(view, "iconView");
			Ui.Do(() => MainWindow.Instance.SelectAlbum(album));
			FileElement doomed = Ui.Run(() => album.GetFileAtIndex(1));
			// Prompting is switched on so the delete dialog appears and is answered with Delete;
			// afterwards the setting must still be false, so the dialog's Delete button does not
			// turn prompting off.
			IO.SetReg("DeleteWithoutPrompting", false);
			Ui.Answer("DeletePictureDialog", d => Ui.Click(d, "deleteButton"));
			Ui.Do(() => { icons.SelectIndex(1); Ui.Call(view, "DeleteSelectedIcons", icons, EventArgs.Empty); });
			// The deleted picture leaves the count and its file goes from disk, while the files
			// list keeps an entry marked deleted="true".
			Assert.Equal(1, album.FileCount);
			Assert.True(doomed.Deleted);
			Assert.False(File.Exists(doomed.FullPath));
			Assert.Contains("deleted=\"true\"", File.ReadAllText(album.FilesPath));
			Assert.False(IO.GetRegBool("DeleteWithoutPrompting"));
		}

		[Fact]
		public void SetsTheWallpaperAndTheScreenSaversAlbum()
		{
			AlbumElement album = NewAlbum("Walls");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.Red) }, album));
			PictureWindow window = OpenPicture(album, 0);
			Ui.Do(() => window.setAsDesktopMenuItem_Click(null, null));
			// The wallpaper choice is read from a velvetia-wallpaper file in $TMPDIR, or in /tmp
			// when that is unset; it must name desktop.bmp in the temp folder, saved at the
			// picture's own 40x30.
			string wallpaper = File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("TMPDIR") ?? "/tmp", "velvetia-wallpaper")).Trim();
			Assert.Equal(Path.Combine(Path.GetTempPath(), "desktop.bmp"), wallpaper);
			Assert.Equal(new Size(40, 30), SizeOf(wallpaper));

			Ui.Do(() => { MainWindow.Instance.SelectAlbum(album); Ui.Call(MainWindow.Instance, "setScreenSaverMenuItem_Click", null, null); });
			// The screen saver's album must be stored as the album's folder.
			Assert.Equal(album.Dir, velvetia.screensaver.Screensaver.GetReg("ScreenSaverAlbum"));
		}

		[Fact]
		public void ShowsTheSlideShowPlainOrOpenGL()
		{
			AlbumElement album = NewAlbum("Show");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 40, 30, Color.Red), Picture("b.jpg", 40, 30, Color.Blue) }, album));
			Ui.Do(() => MainWindow.Instance.SelectAlbum(album));
			// Each pass sets GLScreenSaver and expects the matching form, SlideShow for false and
			// GLSlideShowForm for true; the setting is put back to false afterwards so later slide
			// shows start plain.
			foreach (bool gl in new bool[] { false, true })
			{
				IO.SetReg("GLScreenSaver", gl);
				Ui.Do(() => Ui.Call(MainWindow.Instance, "slideShowMenuItem_Click", null, null));
				Form show = Ui.Run(() => Ui.Newest(gl ? "GLSlideShowForm" : "SlideShow"));
				Assert.NotNull(show);
				Ui.Do(show.Close);
			}
			IO.SetReg("GLScreenSaver", false);
		}

		[Fact]
		public void PrintsAnIndexAndOnePictureOverPagesToThePdfPrinter()
		{
			AlbumElement album = NewAlbum("Print");
			Ui.Do(() => MainWindow.AlbumManager.AddFilesToAlbum(new string[] { Picture("a.jpg", 400, 300, Color.Red), Picture("b.jpg", 300, 400, Color.Blue) }, album));
			AlbumView view = Ui.Field<AlbumView>(MainWindow.Instance, "albumView");
			Ui.Do(() => { MainWindow.Instance.SelectAlbum(album); Ui.Field<IconView>(view, "iconView").SelectAll(); view.print_Click(null, null); });
			// The newest print form: the forms' test leaves one open.
			Form print = Ui.Run(() => Ui.Newest("PrintForm"));
			// With all pictures selected, the print form must open on style 1.
			Assert.Equal(1, Ui.Run(() => Ui.Field<ComboBox>(print, "PrintStyleComboBox").SelectedIndex));

			// cups-pdf writes into the PDF folder of the user's home in the password file.
			string home = null;
			// The sixth field of a passwd line, index 5 after splitting on ':', is the home
			// directory.
			foreach (string line in File.ReadAllLines("/etc/passwd"))
				if (line.StartsWith(Environment.UserName + ":"))
					home = line.Split(':')[5];
			string pdfs = Path.Combine(home, "PDF");
			Func<Form, string> printed = form =>
			{
				// Each job gets a file of its own.
				ArrayList old = new ArrayList(Directory.Exists(pdfs) ? Directory.GetFiles(pdfs) : new string[0]);
				Ui.Answer("DialogForm", d => d.DialogResult = DialogResult.OK);
				Ui.Click(form, "PrintButton");
				for (DateTime until = DateTime.Now.AddSeconds(30); DateTime.Now < until; System.Threading.Thread.Sleep(200))
					if (Directory.Exists(pdfs))
						foreach (string f in Directory.GetFiles(pdfs, "*.pdf"))
							if (!old.Contains(f) && File.ReadAllText(f).TrimEnd().EndsWith("%%EOF"))
								return File.ReadAllText(f);
				return "";
			};
			string pdf = printed(print);
			// One page: the two pictures, and their captions, which cairo draws as pictures too.
			Assert.Equal(4, System.Text.RegularExpressions.Regex.Matches(pdf, "/Subtype */Image").Count);
			// /Count in the page tree gives the number of pages; \b stops "/Count 1" from also
			// matching "/Count 12".
			Assert.Matches("/Count 1\\b", pdf);
			bool previewed = false;
			Ui.Answer("PrintPreviewDialog", d => { previewed = true; d.Close(); });
			Ui.Click(print, "PreviewButton");
			Assert.True(previewed);
			Ui.Do(print.Close);
			bool setUp = false;
			Ui.Answer("DialogForm", d => { setUp = true; d.DialogResult = DialogResult.Cancel; });
			Ui.Do(() => view.printPageSetupMenuItem_Click(null, null));
			Assert.True(setUp);
			// The album printed with nothing chosen is its complete pictures.
			Ui.Do(() => album.GetFileAtIndex(0).FileSize += 1);
			Form whole = Ui.Run(() => { Form f = new PrintForm(album, null); f.Show(); return f; });
			PrintLayoutControl layout = Ui.Field<PrintLayoutControl>(whole, "printLayoutControl1");
			Ui.Do(() => { using (Bitmap b = new Bitmap(100, 100)) Ui.Call(layout, "OnPaint", new PaintEventArgs(Graphics.FromImage(b), new Rectangle(0, 0, 100, 100))); });
			Assert.Equal(new int[] { 1 }, Ui.Run(() => layout.Selections));
			Ui.Do(() => { whole.Close(); album.GetFileAtIndex(0).FileSize -= 1; });

			// A single picture, from its window, may span pages.
			PictureWindow window = OpenPicture(album, 0);
			Ui.Do(() => window.printMenuItem_Click(null, null));
			print = Ui.Run(() => Ui.Newest("PrintForm"));
			// Making the picture two pages wide must raise the page count to 2.
			Ui.Do(() => Ui.Field<NumericUpDown>(print, "pagesWideNumericUpDown").Value = 2);
			Assert.Matches("/Count 2\\b", printed(print));
			Ui.Do(print.Close);
		}
	}
}
