/*
 * Shows one album picture in a form with a toolbar and menus, and keeps a static table from full
 * image path to open window so each picture has at most one window. GetWindow creates and
 * registers a window, ChangePicture moves it to another album file and updates its key, and
 * closing the form goes through ForgetWindow to remove and dispose it. Nearly every button and
 * menu item forwards to the PictureView, which holds the image, zoom and selection. The form
 * itself tracks only which of the best fit, actual size and crop buttons are enabled, building the
 * buttons in Tool order with images from resources.
 */
using System;
using System.Drawing; 
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Resources;

using bedrock.util;

using velvetia.protocol;
using velvetia.util;

namespace velvetia.client {
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/PictureWindow.cs,v 1.15 2003/05/17 01:23:25 devuser Exp $")]
  public class PictureWindow : System.Windows.Forms.Form {
    /// <summary>
    /// This maps a full image path to its open window, so there is at most one window per picture.
    /// </summary>
    private static Hashtable mPictureWindows = new Hashtable();
    
    #region Form Fields
    /// <summary>
    /// The current picture's path, which is also this window's key in mPictureWindows while it is
    /// open; PictureWindow_Closed removes the window by this value.
    /// </summary>
    private string mPath;
    /// <summary>
    /// Buttons sit at the positions of their Tool values, so code reaches them by fixed indices
    /// such as 6, 8 and 9.
    /// </summary>
    private IPToolbar toolBar;
    /// <summary>
    /// Does all the image work; this form forwards edits, zoom, printing and saving to it and reads
    /// back its Image and SelectionRect.
    /// </summary>
    private PictureView pictureView;
    /// <summary>
    /// An empty tooltip marks a separator: AddButton loads no image for it, so it takes no slot in
    /// the image list.
    /// </summary>
    private string[] ToolTips = new string[] {"Previous", "Next", "", "File Operations", "Show picture properties", "Copy the selection", "Crop Image to Selection", "", "Best Fit", "Actual Size", "Zoom In", "Zoom Out", "Rotate Left", "Rotate Right", "", "Make picture Brighter", "Make picture darker", "Increase contrast", "Decrease contrast", "", "Make picture gray", "Invert colors", "Blur", "Make picture look like a painting", "Remove red", "Antique filter", "Add noise", "Trace Edges", "Equalize"};
    /// <summary>
    /// Declaration order is the toolbar order and also indexes ToolTips, so both lists must keep
    /// the same length and order. The separator entries take their place in the order but get no
    /// image.
    /// </summary>
    private enum Tool { previous, next, seperator1, file, info, copy, crop, seperator2, bestfit, actualsize, morezoom, lesszoom, ccwrotate, cwrotate, seperator3, morebright, lessbright, morecontrast, lesscontrast, seperator4, grayscale, invert, blur, paint, redeye, antique, noise, edges, equalize};
    /// <summary>
    /// Drop-down menu of the file toolbar button; its items share click handlers with the matching
    /// items of the main File menu.
    /// </summary>
    private System.Windows.Forms.ContextMenu fileMenu;
    private System.Windows.Forms.MenuItem SaveMenuItem;
    private System.Windows.Forms.MenuItem SaveAsMenuItem;
    private System.Windows.Forms.MenuItem RevertMenuItem;
    private System.Windows.Forms.MenuItem PrintMenuItem;
    private System.Windows.Forms.MenuItem printPreviewMenuItem;
    private System.Windows.Forms.MenuItem printPageSetupMenuItem;
    private System.Windows.Forms.MainMenu mainMenu;
    private System.Windows.Forms.MenuItem mainFileMenu;
    private System.Windows.Forms.MenuItem mainEditMenu;
    private System.Windows.Forms.MenuItem mainFilterMenu;
    private System.Windows.Forms.MenuItem mainBlurMenuItem;
    private System.Windows.Forms.MenuItem mainGrayMenuItem;
    private System.Windows.Forms.MenuItem mainAntiqueMenuItem;
    private System.Windows.Forms.MenuItem mainNoiseMenuItem;
    private System.Windows.Forms.MenuItem mainPaintMenuItem;
    private System.Windows.Forms.MenuItem mainColorizeMenuItem;
    private System.Windows.Forms.MenuItem mainInvertMenuItem;
    private System.Windows.Forms.MenuItem mainRedeyeMenuItem;
    private System.Windows.Forms.MenuItem mainCopyMenuItem;
    private System.Windows.Forms.MenuItem mainCropMenuItem;
    private System.Windows.Forms.MenuItem mainResizeMenuItem;
    private System.Windows.Forms.MenuItem mainRotateLeftMenuItem;
    private System.Windows.Forms.MenuItem mainRotateRightMenuItem;
    private System.Windows.Forms.MenuItem mainViewMenu;
    private System.Windows.Forms.MenuItem mainZoomInMenuItem;
    private System.Windows.Forms.MenuItem mainZoomOutMenuItem;
    private System.Windows.Forms.MenuItem mainActualSizeMenuItem;
    private System.Windows.Forms.MenuItem mainBestFitMenuItem;
    private System.Windows.Forms.MenuItem mainMoreContrastMenuItem;
    private System.Windows.Forms.MenuItem mainLessContrastMenuItem;
    private System.Windows.Forms.MenuItem mainBrighterMenuItem;
    private System.Windows.Forms.MenuItem mainDarkerMenuItem;
    private System.Windows.Forms.MenuItem mainSaveMenuItem;
    private System.Windows.Forms.MenuItem mainSaveAsMenuItem;
    private System.Windows.Forms.MenuItem mainRevertMenuItem;
    private System.Windows.Forms.MenuItem mainPrintMenuItem;
    private System.Windows.Forms.MenuItem mainHelpMenu;
    private System.Windows.Forms.MenuItem mainHelpMenuItem;
    private System.Windows.Forms.MenuItem mainDesktopMenuItem;
    private System.Windows.Forms.MenuItem nextPictureMenuItem;
    private System.Windows.Forms.MenuItem previousPictureMenuItem;
    /// <summary>
    /// Set to 16x16 at 32-bit depth in the constructor, the same size as mToolbarImagesWithAlpha,
    /// and assigned to the toolbar beside it.
    /// </summary>
    private ImageList il = new ImageList();
    private System.ComponentModel.Container components = null;
		/// <summary>
		/// Gets one image per non-separator tool, in Tool order; each button's ImageIndex points
		/// into this list.
		/// </summary>
		private IPImageList mToolbarImagesWithAlpha = new IPImageList();
    /// <summary>
    /// The album that ChangePicture steps through by AlbumIndex, using FileCount and FilesArray.
    /// </summary>
    private AlbumElement mAlbum;
    /// <summary>
    /// The file passed at creation; ChangePicture does not update it, so after stepping it still
    /// names the first file shown.
    /// </summary>
    private FileElement mFile;
    /// <summary>
    /// This starts at -1 until a caller sets it; stepping from -1 gives 0 going forward, or wraps
    /// to the last file going backward.
    /// </summary>
    private int mAlbumIndex = -1;
    private MenuItem mainEdgesMenuItem;
    private System.Windows.Forms.MenuItem mainEqualizeMenuItem;
    #endregion
    
    /// <summary>
    /// InitializeComponent must run first, because it creates toolBar and pictureView, which the
    /// lines below use.
    /// </summary>
    public PictureWindow(string path, AlbumElement album, velvetia.protocol.FileElement file) {
      InitializeComponent();

      // The image lists are sized before AddButton runs, so every image added below goes into a
      // list that is already 16x16.
      il.ColorDepth = ColorDepth.Depth32Bit;
      il.ImageSize = new System.Drawing.Size(16,16);
      mToolbarImagesWithAlpha.ImageSize = new System.Drawing.Size(16,16);
      toolBar.ImageListWithAlpha = mToolbarImagesWithAlpha;
      toolBar.ImageList = il;
	      
      // Enum.GetValues returns the values sorted by value, which here is declaration order, so
      // button positions match Tool values 0 to 28.
      foreach (Tool i in Enum.GetValues(typeof(Tool))) {
				AddButton(i);
      }
      // Buttons are indexed by their position in Tool, so 8 is bestfit and 6 is crop; reordering
      // the enum changes which buttons these indices reach. Best fit starts on, and crop stays off
      // until a selection exists.
      toolBar.Buttons[8].Enabled = false;
      toolBar.Buttons[6].Enabled = false;
      // Repaints the toolbar so the changed enabled states show at once.
      toolBar.Invalidate();
      mAlbum = album;
      mFile = file;
      // Set last; the setter loads the picture into the view, turns on best fit and sizes the
      // window to it.
      ImagePath = path;
    }

    #region Properties
    public string ImagePath {
      get { return mPath; }
      set { mPath = value; 
        // The view gets the new path before the sizing below reads pictureView.Image.
        pictureView.ImagePath = value;
        // Every picture, including each one ChangePicture switches to, starts in best fit mode.
        pictureView.BestFit = true;
        // A provisional title; GetWindow and ChangePicture replace it with the file's caption when
        // one exists.
        this.Text = Path.GetFileNameWithoutExtension(mPath);
        // This runs on every path change, so each picture switch subscribes the same handler again
        // and it fires once per earlier switch.
        pictureView.CanCropPicture_Changed += new EventHandler(canCropPicture_Changed);

        FileInfo fi = new FileInfo(mPath);
        if (fi.Exists) {
          // The window is sized only when the file exists, so a missing file keeps the current
          // size. Fit target example: a 1280x1024 working area gives at most 1260x924 for the
          // picture, plus the toolbar height.
          Size wantSize = ((Image)pictureView.Image).Size;
          // The width margin is 20 and the height margin is 100 of the working area, leaving room
          // for frame, menu and title.
          Size size = Geometry.FitSize(wantSize, new Size(Screen.PrimaryScreen.WorkingArea.Width - 20, Screen.PrimaryScreen.WorkingArea.Height - 100));
          // The client height adds the toolbar because the docked view fills only the space left
          // below it.
          this.SetClientSizeCore(size.Width, size.Height + toolBar.Height); // not sure about toolbar height, but WHATEVER.
        }
      }
    }
    /// <summary>
    /// Callers set the starting position here; ChangePicture reads and writes the index through
    /// this property.
    /// </summary>
    public int AlbumIndex {
      get { return mAlbumIndex; }
      set { mAlbumIndex = value; }
    }
    #endregion

    #region Dispose
    protected override void Dispose( bool disposing ) {
      if( disposing ) if (components != null) components.Dispose();
      base.Dispose( disposing );
    }
    /// <summary>
    /// The lookup happens before the thumbnail check, but a file with a missing thumbnail always
    /// returns null, even if a window is already open. With create false, null means no window is
    /// open for that path.
    /// </summary>
    public static PictureWindow GetWindow(AlbumElement album, FileElement file, bool create) {
      string path = file.FullPath;
      // A Hashtable indexer returns null for a key it does not hold, so w is null when no window
      // is open for this path.
      PictureWindow w = (PictureWindow)mPictureWindows[path];

      if (file.MissingThumbnail) return null;

      if (w == null) {
        if (create) {
          // The constructor loads and sizes the picture before the title and registry entry are
          // set.
          w = new PictureWindow(path, album, file);
          // This is recorded only when a new window is created, not when an existing one is
          // returned.
          LastSeenManager.Instance().See(file.RelPath);
          // This replaces the bare file name that the ImagePath setter set in the constructor.
          w.Text = file.Caption != null ? file.Caption : Path.GetFileName(path);
          // Only windows made here are registered, so ChangePicture and ForgetWindow rely on this
          // entry existing.
          mPictureWindows[path] = w;
        }
      }
      return w;
    }
    
    /// <summary>
    /// Shown callers pass 1 for next and -1 for previous. Because the current path is removed
    /// first, the loop can land on the current file again. Example with 3 files at index 1 and
    /// offset 1: it tries 2, then 0, then 1, and if only index 1 qualifies the window keeps that
    /// picture.
    /// </summary>
    private void ChangePicture(int offset) {
      // The registry is keyed by image path, so the old key is removed before the path changes and
      // the new one is added after.
      mPictureWindows.Remove(ImagePath);

      FileElement thisFile = null;
      bool havePicture = false;
      // Bounds the search to one pass over the album; with zero files the loop never runs and the
      // window is re-registered under its old path.
      int steps = mAlbum.FileCount;
      // Steps in the direction of offset, wrapping past either end, until it reaches a file that
      // is complete, not hidden and not shown in another window. After one round with none, the
      // window keeps its picture.
      while (!havePicture && steps-- > 0) {
        AlbumIndex += offset;
        // Wraparound example: with 5 files, index 0 and offset -1 gives -1, which becomes 4; index
        // 4 and offset 1 gives 5, which becomes 0.
        if (AlbumIndex < 0) AlbumIndex = mAlbum.FileCount - 1;
        else if (AlbumIndex >= mAlbum.FileCount) AlbumIndex = 0;

        // FilesArray entries are cast to FileElement, so the album must hold only those at every
        // index.
        thisFile = (FileElement)mAlbum.FilesArray[AlbumIndex];
        havePicture = thisFile.IsComplete && !thisFile.Hidden && !mPictureWindows.Contains(thisFile.FullPath);
      } 

      if (havePicture) {
        // Setting ImagePath reloads the view and resizes the window for the new picture.
        ImagePath = thisFile.FullPath;
        // Falls back to the bare Filename, unlike GetWindow, which uses the file name taken from
        // the full path.
        this.Text = thisFile.Caption != null ? thisFile.Caption : thisFile.Filename;
      }
      // Hashtable.Add throws on a duplicate key; this key is either the old path removed at the
      // start or a path the loop found absent.
      mPictureWindows.Add(ImagePath, this);
    }
    
    /// <summary>
    /// The path must be registered: a path with no window gives null and w.Dispose throws.
    /// </summary>
    public static void ForgetWindow(string path) {
      // The entry is read before it is removed so the window can still be disposed afterwards.
      PictureWindow w = (PictureWindow)mPictureWindows[path];
      mPictureWindows.Remove(path);
      w.Dispose();
    }

    #endregion
    #region Windows Form Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
      System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PictureWindow));
      this.toolBar = new IPToolbar();
      this.pictureView = new PictureView();
      this.fileMenu = new System.Windows.Forms.ContextMenu();
      this.SaveMenuItem = new System.Windows.Forms.MenuItem();
      this.SaveAsMenuItem = new System.Windows.Forms.MenuItem();
      this.RevertMenuItem = new System.Windows.Forms.MenuItem();
      this.PrintMenuItem = new System.Windows.Forms.MenuItem();
      this.printPreviewMenuItem = new System.Windows.Forms.MenuItem();
      this.printPageSetupMenuItem = new System.Windows.Forms.MenuItem();
      this.mainMenu = new System.Windows.Forms.MainMenu();
      this.mainFileMenu = new System.Windows.Forms.MenuItem();
      this.mainSaveMenuItem = new System.Windows.Forms.MenuItem();
      this.mainSaveAsMenuItem = new System.Windows.Forms.MenuItem();
      this.mainRevertMenuItem = new System.Windows.Forms.MenuItem();
      this.mainDesktopMenuItem = new System.Windows.Forms.MenuItem();
      this.mainPrintMenuItem = new System.Windows.Forms.MenuItem();
      this.mainEditMenu = new System.Windows.Forms.MenuItem();
      this.mainCopyMenuItem = new System.Windows.Forms.MenuItem();
      this.mainCropMenuItem = new System.Windows.Forms.MenuItem();
      this.mainResizeMenuItem = new System.Windows.Forms.MenuItem();
      this.mainRotateLeftMenuItem = new System.Windows.Forms.MenuItem();
      this.mainRotateRightMenuItem = new System.Windows.Forms.MenuItem();
      this.mainViewMenu = new System.Windows.Forms.MenuItem();
      this.mainZoomInMenuItem = new System.Windows.Forms.MenuItem();
      this.mainZoomOutMenuItem = new System.Windows.Forms.MenuItem();
      this.mainActualSizeMenuItem = new System.Windows.Forms.MenuItem();
      this.mainBestFitMenuItem = new System.Windows.Forms.MenuItem();
      this.nextPictureMenuItem = new System.Windows.Forms.MenuItem();
      this.previousPictureMenuItem = new System.Windows.Forms.MenuItem();
      this.mainFilterMenu = new System.Windows.Forms.MenuItem();
      this.mainInvertMenuItem = new System.Windows.Forms.MenuItem();
      this.mainBlurMenuItem = new System.Windows.Forms.MenuItem();
      this.mainGrayMenuItem = new System.Windows.Forms.MenuItem();
      this.mainAntiqueMenuItem = new System.Windows.Forms.MenuItem();
      this.mainNoiseMenuItem = new System.Windows.Forms.MenuItem();
      this.mainPaintMenuItem = new System.Windows.Forms.MenuItem();
      this.mainColorizeMenuItem = new System.Windows.Forms.MenuItem();
      this.mainRedeyeMenuItem = new System.Windows.Forms.MenuItem();
      this.mainMoreContrastMenuItem = new System.Windows.Forms.MenuItem();
      this.mainLessContrastMenuItem = new System.Windows.Forms.MenuItem();
      this.mainBrighterMenuItem = new System.Windows.Forms.MenuItem();
      this.mainDarkerMenuItem = new System.Windows.Forms.MenuItem();
      this.mainEdgesMenuItem = new System.Windows.Forms.MenuItem();
      this.mainHelpMenu = new System.Windows.Forms.MenuItem();
      this.mainHelpMenuItem = new System.Windows.Forms.MenuItem();
      this.mainEdgesMenuItem = new System.Windows.Forms.MenuItem();
      this.mainEqualizeMenuItem = new System.Windows.Forms.MenuItem();
      this.SuspendLayout();
      // 
      // toolBar
      // 
      this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
      this.toolBar.DropDownArrows = true;
      this.toolBar.ImageListWithAlpha = null;
      this.toolBar.Name = "toolBar";
      this.toolBar.ShowToolTips = true;
      this.toolBar.Size = new System.Drawing.Size(292, 39);
      this.toolBar.TabIndex = 0;
      this.toolBar.Wrappable = false;
      this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
      // 
      // pictureView
      // 
      this.pictureView.AutoScroll = true;
      this.pictureView.BackColor = System.Drawing.SystemColors.ControlLight;
      this.pictureView.ContextMenu = null;
      this.pictureView.Cursor = System.Windows.Forms.Cursors.Cross;
      this.pictureView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.pictureView.Image = null;
      this.pictureView.Location = new System.Drawing.Point(0, 39);
      this.pictureView.Name = "pictureView";
      this.pictureView.ImagePath = null;
      this.pictureView.SelectionRect = new System.Drawing.Rectangle(0, 0, 0, 0);
      this.pictureView.Size = new System.Drawing.Size(292, 227);
      this.pictureView.TabIndex = 1;
      this.pictureView.Zoom = 1;
      // 
      // fileMenu
      // 
      this.fileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.SaveMenuItem,
                                                                              this.SaveAsMenuItem,
                                                                              this.RevertMenuItem,
                                                                              this.PrintMenuItem,
                                                                              this.printPreviewMenuItem,
                                                                              this.printPageSetupMenuItem});
      // 
      // SaveMenuItem
      // 
      this.SaveMenuItem.Index = 0;
      this.SaveMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
      this.SaveMenuItem.Text = "Save";
      this.SaveMenuItem.Click += new System.EventHandler(this.savePictureMenuItem_Click);
      // 
      // SaveAsMenuItem
      // 
      this.SaveAsMenuItem.Index = 1;
      this.SaveAsMenuItem.Text = "Save As...";
      this.SaveAsMenuItem.Click += new System.EventHandler(this.saveAsPictureMenuItem_Click);
      // 
      // RevertMenuItem
      // 
      this.RevertMenuItem.Index = 2;
      this.RevertMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
      this.RevertMenuItem.Text = "Revert";
      this.RevertMenuItem.Click += new System.EventHandler(this.revertMenuItem_Click);
      // 
      // PrintMenuItem
      // 
      this.PrintMenuItem.Index = 3;
      this.PrintMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
      this.PrintMenuItem.Text = "Print...";
      this.PrintMenuItem.Click += new System.EventHandler(this.printMenuItem_Click);
      // 
      // printPreviewMenuItem
      // 
      this.printPreviewMenuItem.Index = 4;
      this.printPreviewMenuItem.Text = "Print Preview...";
      this.printPreviewMenuItem.Click += new System.EventHandler(this.printPreviewMenuItem_Click);
      // 
      // printPageSetupMenuItem
      // 
      this.printPageSetupMenuItem.Index = 5;
      this.printPageSetupMenuItem.Text = "Page Setup...";
      this.printPageSetupMenuItem.Click += new System.EventHandler(this.printPageSetupMenuItem_Click);
      // 
      // mainMenu
      // 
      this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                              this.mainFileMenu,
                                                                              this.mainEditMenu,
                                                                              this.mainViewMenu,
                                                                              this.mainFilterMenu,
                                                                              this.mainHelpMenu});
      // 
      // mainFileMenu
      // 
      this.mainFileMenu.Index = 0;
      this.mainFileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.mainSaveMenuItem,
                                                                                  this.mainSaveAsMenuItem,
                                                                                  this.mainRevertMenuItem,
                                                                                  this.mainDesktopMenuItem,
                                                                                  this.mainPrintMenuItem});
      this.mainFileMenu.Text = "File";
      // 
      // mainSaveMenuItem
      // 
      this.mainSaveMenuItem.Index = 0;
      this.mainSaveMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
      this.mainSaveMenuItem.Text = "Save";
      this.mainSaveMenuItem.Click += new System.EventHandler(this.savePictureMenuItem_Click);
      // 
      // mainSaveAsMenuItem
      // 
      this.mainSaveAsMenuItem.Index = 1;
      this.mainSaveAsMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftS;
      this.mainSaveAsMenuItem.Text = "Save as...";
      this.mainSaveAsMenuItem.Click += new System.EventHandler(this.saveAsPictureMenuItem_Click);
      // 
      // mainRevertMenuItem
      // 
      this.mainRevertMenuItem.Index = 2;
      this.mainRevertMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlZ;
      this.mainRevertMenuItem.Text = "Revert";
      this.mainRevertMenuItem.Click += new System.EventHandler(this.revertMenuItem_Click);
      // 
      // mainDesktopMenuItem
      // 
      this.mainDesktopMenuItem.Index = 3;
      this.mainDesktopMenuItem.Text = "Set as Desktop";
      this.mainDesktopMenuItem.Click += new System.EventHandler(this.setAsDesktopMenuItem_Click);
      // 
      // mainPrintMenuItem
      // 
      this.mainPrintMenuItem.Index = 4;
      this.mainPrintMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlP;
      this.mainPrintMenuItem.Text = "Print...";
      this.mainPrintMenuItem.Click += new System.EventHandler(this.printMenuItem_Click);
      // 
      // mainEditMenu
      // 
      this.mainEditMenu.Index = 1;
      this.mainEditMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.mainCopyMenuItem,
                                                                                  this.mainCropMenuItem,
                                                                                  this.mainResizeMenuItem,
                                                                                  this.mainRotateLeftMenuItem,
                                                                                  this.mainRotateRightMenuItem});
      this.mainEditMenu.Text = "Edit";
      // 
      // mainCopyMenuItem
      // 
      this.mainCopyMenuItem.Index = 0;
      this.mainCopyMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlC;
      this.mainCopyMenuItem.Text = "Copy";
      this.mainCopyMenuItem.Click += new System.EventHandler(this.copyMenuItem_Click);
      // 
      // mainCropMenuItem
      // 
      this.mainCropMenuItem.Index = 1;
      this.mainCropMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlX;
      this.mainCropMenuItem.Text = "Crop";
      this.mainCropMenuItem.Click += new System.EventHandler(this.cropMenuItem_Click);
      // 
      // mainResizeMenuItem
      // 
      this.mainResizeMenuItem.Index = 2;
      this.mainResizeMenuItem.Shortcut = System.Windows.Forms.Shortcut.F2;
      this.mainResizeMenuItem.Text = "Resize";
      this.mainResizeMenuItem.Click += new System.EventHandler(this.resizeMenuItem_Click);
      // 
      // mainRotateLeftMenuItem
      // 
      this.mainRotateLeftMenuItem.Index = 3;
      this.mainRotateLeftMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlQ;
      this.mainRotateLeftMenuItem.Text = "Rotate Left";
      this.mainRotateLeftMenuItem.Click += new System.EventHandler(this.rotateLeftMenuItem_Click);
      // 
      // mainRotateRightMenuItem
      // 
      this.mainRotateRightMenuItem.Index = 4;
      this.mainRotateRightMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlW;
      this.mainRotateRightMenuItem.Text = "Rotate Right";
      this.mainRotateRightMenuItem.Click += new System.EventHandler(this.rotateRightMenuItem_Click);
      // 
      // mainViewMenu
      // 
      this.mainViewMenu.Index = 2;
      this.mainViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.mainZoomInMenuItem,
                                                                                  this.mainZoomOutMenuItem,
                                                                                  this.mainActualSizeMenuItem,
                                                                                  this.mainBestFitMenuItem,
                                                                                  this.nextPictureMenuItem,
                                                                                  this.previousPictureMenuItem});
      this.mainViewMenu.Text = "View";
      // 
      // mainZoomInMenuItem
      // 
      this.mainZoomInMenuItem.Index = 0;
      this.mainZoomInMenuItem.Shortcut = System.Windows.Forms.Shortcut.Ins;
      this.mainZoomInMenuItem.Text = "Zoom In";
      this.mainZoomInMenuItem.Click += new System.EventHandler(this.zoomInMenuItem_Click);
      // 
      // mainZoomOutMenuItem
      // 
      this.mainZoomOutMenuItem.Index = 1;
      this.mainZoomOutMenuItem.Shortcut = System.Windows.Forms.Shortcut.Del;
      this.mainZoomOutMenuItem.Text = "Zoom Out";
      this.mainZoomOutMenuItem.Click += new System.EventHandler(this.zoomOutMenuItem_Click);
      // 
      // mainActualSizeMenuItem
      // 
      this.mainActualSizeMenuItem.Index = 2;
      this.mainActualSizeMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
      this.mainActualSizeMenuItem.Text = "Actual Size";
      this.mainActualSizeMenuItem.Click += new System.EventHandler(this.actualSizeMenuItem_Click);
      // 
      // mainBestFitMenuItem
      // 
      this.mainBestFitMenuItem.Index = 3;
      this.mainBestFitMenuItem.Shortcut = System.Windows.Forms.Shortcut.CtrlB;
      this.mainBestFitMenuItem.Text = "Best Fit";
      this.mainBestFitMenuItem.Click += new System.EventHandler(this.bestFitMenuItem_Click);
      // 
      // nextPictureMenuItem
      // 
      this.nextPictureMenuItem.Index = 4;
      this.nextPictureMenuItem.Text = "Next Picture";
      this.nextPictureMenuItem.Click += new System.EventHandler(this.nextPictureMenuItem_Click);
      // 
      // previousPictureMenuItem
      // 
      this.previousPictureMenuItem.Index = 5;
      this.previousPictureMenuItem.Text = "Previous Picture";
      this.previousPictureMenuItem.Click += new System.EventHandler(this.previousPictureMenuItem_Click);
      // 
      // mainFilterMenu
      // 
      this.mainFilterMenu.Index = 3;
      this.mainFilterMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                    this.mainInvertMenuItem,
                                                                                    this.mainBlurMenuItem,
                                                                                    this.mainGrayMenuItem,
                                                                                    this.mainAntiqueMenuItem,
                                                                                    this.mainNoiseMenuItem,
                                                                                    this.mainPaintMenuItem,
                                                                                    this.mainColorizeMenuItem,
                                                                                    this.mainRedeyeMenuItem,
                                                                                    this.mainMoreContrastMenuItem,
                                                                                    this.mainLessContrastMenuItem,
                                                                                    this.mainBrighterMenuItem,
                                                                                    this.mainDarkerMenuItem,
                                                                                    this.mainEdgesMenuItem,
                                                                                    this.mainEqualizeMenuItem});
      this.mainFilterMenu.Text = "Filter";
      // 
      // mainInvertMenuItem
      // 
      this.mainInvertMenuItem.Index = 0;
      this.mainInvertMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF1;
      this.mainInvertMenuItem.Text = "Invert";
      this.mainInvertMenuItem.Click += new System.EventHandler(this.invertMenuItem_Click);
      // 
      // mainBlurMenuItem
      // 
      this.mainBlurMenuItem.Index = 1;
      this.mainBlurMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF2;
      this.mainBlurMenuItem.Text = "Blur";
      this.mainBlurMenuItem.Click += new System.EventHandler(this.blurMenuItem_Click);
      // 
      // mainGrayMenuItem
      // 
      this.mainGrayMenuItem.Index = 2;
      this.mainGrayMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF3;
      this.mainGrayMenuItem.Text = "Greyscale";
      this.mainGrayMenuItem.Click += new System.EventHandler(this.grayMenuItem_Click);
      // 
      // mainAntiqueMenuItem
      // 
      this.mainAntiqueMenuItem.Index = 3;
      this.mainAntiqueMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF4;
      this.mainAntiqueMenuItem.Text = "Antique";
      this.mainAntiqueMenuItem.Click += new System.EventHandler(this.antiqueMenuItem_Click);
      // 
      // mainNoiseMenuItem
      // 
      this.mainNoiseMenuItem.Index = 4;
      this.mainNoiseMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF5;
      this.mainNoiseMenuItem.Text = "Noise";
      this.mainNoiseMenuItem.Click += new System.EventHandler(this.noiseMenuItem_Click);
      // 
      // mainPaintMenuItem
      // 
      this.mainPaintMenuItem.Index = 5;
      this.mainPaintMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF6;
      this.mainPaintMenuItem.Text = "Paint";
      this.mainPaintMenuItem.Click += new System.EventHandler(this.paintMenuItem_Click);
      // 
      // mainColorizeMenuItem
      // 
      this.mainColorizeMenuItem.Index = 6;
      this.mainColorizeMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF7;
      this.mainColorizeMenuItem.Text = "Colorize";
      this.mainColorizeMenuItem.Click += new System.EventHandler(this.colorizeMenuItem_Click);
      // 
      // mainRedeyeMenuItem
      // 
      this.mainRedeyeMenuItem.Index = 7;
      this.mainRedeyeMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF8;
      this.mainRedeyeMenuItem.Text = "Remove Redeye";
      this.mainRedeyeMenuItem.Click += new System.EventHandler(this.redeyeMenuItem_Click);
      // 
      // mainMoreContrastMenuItem
      // 
      this.mainMoreContrastMenuItem.Index = 8;
      this.mainMoreContrastMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF9;
      this.mainMoreContrastMenuItem.Text = "More Contrast";
      this.mainMoreContrastMenuItem.Click += new System.EventHandler(this.moreContrastMenuItem_Click);
      // 
      // mainLessContrastMenuItem
      // 
      this.mainLessContrastMenuItem.Index = 9;
      this.mainLessContrastMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF10;
      this.mainLessContrastMenuItem.Text = "Less Contrast";
      this.mainLessContrastMenuItem.Click += new System.EventHandler(this.lessContrastMenuItem_Click);
      // 
      // mainBrighterMenuItem
      // 
      this.mainBrighterMenuItem.Index = 10;
      this.mainBrighterMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF11;
      this.mainBrighterMenuItem.Text = "Brighter";
      this.mainBrighterMenuItem.Click += new System.EventHandler(this.brighterMenuItem_Click);
      // 
      // mainDarkerMenuItem
      // 
      this.mainDarkerMenuItem.Index = 11;
      this.mainDarkerMenuItem.Shortcut = System.Windows.Forms.Shortcut.AltF12;
      this.mainDarkerMenuItem.Text = "Darker";
      this.mainDarkerMenuItem.Click += new System.EventHandler(this.darkerMenuItem_Click);
      // 
      // mainEdgesMenuItem
      // 
      this.mainEdgesMenuItem.Index = 12;
      this.mainEdgesMenuItem.Text = "Edges";
      this.mainEdgesMenuItem.Click += new System.EventHandler(this.edgesMenuItem_Click);
      // 
      // mainHelpMenu
      // 
      this.mainHelpMenu.Index = 4;
      this.mainHelpMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                  this.mainHelpMenuItem});
      this.mainHelpMenu.Text = "Help";
      // 
      // mainHelpMenuItem
      // 
      this.mainHelpMenuItem.Index = 0;
      this.mainHelpMenuItem.Text = "Image Help...";
      this.mainHelpMenuItem.Click += new System.EventHandler(this.mainHelpMenuItem_Click);
      // 
      // mainEdgesMenuItem
      // 
      this.mainEdgesMenuItem.Index = 12;
      this.mainEdgesMenuItem.Text = "Edges";
      // 
      // mainEqualizeMenuItem
      // 
      this.mainEqualizeMenuItem.Index = 13;
      this.mainEqualizeMenuItem.Text = "Equalize";
      this.mainEqualizeMenuItem.Click += new System.EventHandler(this.equalizeMenuItem_Click);
      // 
      // PictureWindow
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(292, 266);
      this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                  this.pictureView,
                                                                  this.toolBar});
      this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      this.Menu = this.mainMenu;
      this.MinimumSize = new System.Drawing.Size(128, 128);
      this.Name = "PictureWindow";
      this.Text = "PictureWindow";
      this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PictureWindow_KeyDown);
      this.Closing += new System.ComponentModel.CancelEventHandler(this.PictureWindow_Closing);
      this.Load += new System.EventHandler(this.PictureWindow_Load);
      this.Closed += new System.EventHandler(this.PictureWindow_Closed);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// The Tag keeps the Tool value, so toolBar_ButtonClick can tell buttons apart no matter where
    /// they sit.
    /// </summary>
    private void AddButton(Tool tool) {
      ToolBarButton button = new ToolBarButton();
      button.Tag = tool;
      // Example: bestfit has value 8, and ToolTips[8] is "Best Fit"; a separator such as
      // seperator2 at 7 reads the empty string.
      button.ToolTipText = ToolTips[(int)tool];
      if (button.ToolTipText.Length > 0) {
        // Images are looked up by the enum member's name, so renaming a Tool value needs a
        // matching "img.<name>.png" resource. ImageIndex is the running count of images, not the
        // tool position, because separators add none.
        mToolbarImagesWithAlpha.Add(IO.ResourceBitmapNamed("img." + Enum.GetName(typeof(Tool), tool) + ".png"));
        // Example: bestfit is the seventh tool with an image, after previous, next, file, info,
        // copy and crop, so it gets ImageIndex 6 even though its Tool value is 8.
        button.ImageIndex = mToolbarImagesWithAlpha.Count - 1;
      }

      switch (tool) {
        case Tool.seperator1:
        case Tool.seperator2:
        case Tool.seperator3:
        case Tool.seperator4:
          button.Style = ToolBarButtonStyle.Separator;
          break;
        case Tool.file:
          // With the DropDownButton style, the arrow part opens fileMenu and the main part raises
          // ButtonClick like a push button.
          button.Style = ToolBarButtonStyle.DropDownButton;
          button.DropDownMenu = fileMenu;
          break;
        default:
          button.Style = ToolBarButtonStyle.PushButton;
          break;
      }
      
      // Buttons are appended, so calling AddButton in any other order than Tool order would break
      // the fixed indices used elsewhere.
      toolBar.Buttons.Add(button);
    }
    
    private void PictureWindow_Closed(object sender, EventArgs e) {
      // mPath is the current picture, which matches the registry key kept up to date by
      // ChangePicture.
      ForgetWindow(mPath);
    }
    private void PictureWindow_Closing(object sender, CancelEventArgs e) {
    }
    
    /// <summary>
    /// Each case reuses a menu handler, so a button and its menu item do the same work, including
    /// the button-state updates in the zoom handlers. Previous and next go through the menu
    /// handlers and so also raise previousPicture_Click and nextPicture_Click.
    /// </summary>
    private void toolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e) {
      switch ((Tool)e.Button.Tag) {
        case Tool.previous: previousPictureMenuItem_Click(sender, e); break;
        case Tool.next: nextPictureMenuItem_Click(sender, e); break;
        // The file button is a drop-down; clicking its main part saves, and the arrow opens
        // fileMenu.
        case Tool.file: savePictureMenuItem_Click(sender, e); break;
        case Tool.bestfit: bestFitMenuItem_Click(sender, e); break;
        case Tool.actualsize: actualSizeMenuItem_Click(sender, e); break;
        case Tool.cwrotate: rotateRightMenuItem_Click(sender, e); break;
        case Tool.ccwrotate: rotateLeftMenuItem_Click(sender, e); break;
        case Tool.copy: copyMenuItem_Click(sender, e); break;
        case Tool.crop: cropMenuItem_Click(sender, e); break;
        case Tool.morebright: brighterMenuItem_Click(sender, e); break;
        case Tool.lessbright: darkerMenuItem_Click(sender, e); break;
        case Tool.morecontrast: moreContrastMenuItem_Click(sender, e); break;
        case Tool.lesscontrast: lessContrastMenuItem_Click(sender, e); break;
        case Tool.redeye: redeyeMenuItem_Click(sender, e); break;
        case Tool.blur: blurMenuItem_Click(sender, e); break;
        case Tool.grayscale: grayMenuItem_Click(sender, e); break;
        case Tool.antique: antiqueMenuItem_Click(sender, e); break;
        case Tool.noise: noiseMenuItem_Click(sender, e); break;
        case Tool.paint: paintMenuItem_Click(sender, e); break;
        case Tool.invert: invertMenuItem_Click(sender, e); break;
        case Tool.morezoom: zoomInMenuItem_Click(sender, e); break;
        case Tool.lesszoom: zoomOutMenuItem_Click(sender, e); break;
        case Tool.info: FileInfo fi = new FileInfo(mPath); break;
        case Tool.edges: edgesMenuItem_Click(sender, e); break;
        case Tool.equalize: equalizeMenuItem_Click(sender, e); break;
      }
    }
    
    /// <summary>
    /// Tells the view to show the picture at its own pixel size.
    /// </summary>
    public void actualSizeMenuItem_Click(object sender, EventArgs e) {
      pictureView.actualSizeMenuItem_Click(sender, e);
      // Actual size and best fit exclude each other, so each disables its own button and enables
      // the other. Indices 8 and 9 follow the Tool order.
      toolBar.Buttons[8].Enabled = true;
      toolBar.Buttons[9].Enabled = false;
    }
    
    public void bestFitMenuItem_Click(object sender, EventArgs e) {
      pictureView.bestFitMenuItem_Click(sender, e);
      toolBar.Buttons[8].Enabled = false;
      toolBar.Buttons[9].Enabled = true;
    }
    
    public void zoomInMenuItem_Click(object sender, EventArgs e) {
      pictureView.zoomInMenuItem_Click(sender,e);
      // After a zoom step, neither best fit nor actual size is in effect, so both are offered
      // again.
      toolBar.Buttons[8].Enabled = true;
      toolBar.Buttons[9].Enabled = true;
    }
    
    public void zoomOutMenuItem_Click(object sender, EventArgs e) {
      pictureView.zoomOutMenuItem_Click(sender, e);
      toolBar.Buttons[8].Enabled = true;
      toolBar.Buttons[9].Enabled = true;
    }

    /// <summary>
    /// The filter handlers from here on only forward to the view, which changes the picture; this
    /// form keeps no image state.
    /// </summary>
    public void edgesMenuItem_Click(object sender, EventArgs e) {
      pictureView.edgesMenuItem_Click(sender,e);
    }

    public void equalizeMenuItem_Click(object sender, EventArgs e) {
      pictureView.equalizeMenuItem_Click(sender,e);
    }

    public void blurMenuItem_Click(object sender, EventArgs e) {
      pictureView.blurMenuItem_Click(sender,e);
    }

    public void paintMenuItem_Click(object sender, EventArgs e) {
      pictureView.paintMenuItem_Click(sender,e);
    }

    public void redeyeMenuItem_Click(object sender, EventArgs e) {
      pictureView.redeyeMenuItem_Click(sender,e);
    }

    public void grayMenuItem_Click(object sender, EventArgs e) {
      pictureView.grayMenuItem_Click(sender,e);
    }

    public void invertMenuItem_Click(object sender, EventArgs e) {
      pictureView.invertMenuItem_Click(sender,e);
    }

    public void brighterMenuItem_Click(object sender, EventArgs e) {
      pictureView.brighterMenuItem_Click(sender,e);
    }

    public void darkerMenuItem_Click(object sender, EventArgs e) {
      pictureView.darkerMenuItem_Click(sender,e);
    }

    public void moreContrastMenuItem_Click(object sender, EventArgs e) {
      pictureView.moreContrastMenuItem_Click(sender,e);
    }

    public void lessContrastMenuItem_Click(object sender, EventArgs e) {
      pictureView.lessContrastMenuItem_Click(sender,e);
    }

    public void antiqueMenuItem_Click(object sender, EventArgs e) {
      pictureView.antiqueMenuItem_Click(sender,e);
    }

    public void noiseMenuItem_Click(object sender, EventArgs e) {
      pictureView.noiseMenuItem_Click(sender,e);
    }

    /// <summary>
    /// No toolbar button maps to colorize, so the Filter menu is its only entry point.
    /// </summary>
    private void colorizeMenuItem_Click(object sender, EventArgs e) {
      pictureView.colorizeMenuItem_Click(sender,e);
    }

    /// <summary>
    /// Reached only from the main File menu; no toolbar button or fileMenu item maps to it.
    /// </summary>
    public void setAsDesktopMenuItem_Click(object sender, EventArgs e) {
      pictureView.setAsDesktopMenuItem_Click(sender,e);
    }

    public void showPropertiesMenuItem_Click(object sender, EventArgs e) {
    }
    
    public void savePictureMenuItem_Click(object sender, EventArgs e) {
      pictureView.savePictureMenuItem_Click(sender,e);
    }

    public void canCropPicture_Changed(object sender, EventArgs e) {
      // Buttons[6] is the crop tool. It is enabled only while the view has a non-empty selection.
      toolBar.Buttons[6].Enabled = pictureView.SelectionRect != Rectangle.Empty;
    }
    
    public void saveAsPictureMenuItem_Click(object sender, EventArgs e) {
      pictureView.saveAsPictureMenuItem_Click(sender,e);
    }
    
    public void revertMenuItem_Click(object sender, EventArgs e) {
      pictureView.revertMenuItem_Click(sender,e);
    }
    
    public void rotateLeftMenuItem_Click(object sender, EventArgs e) {
      pictureView.rotateLeftMenuItem_Click(sender,e);
    }

    public void rotateRightMenuItem_Click(object sender, EventArgs e) {
      pictureView.rotateRightMenuItem_Click(sender,e);
    }

    /// <summary>
    /// The view's method for this has a different name, print_Click.
    /// </summary>
    public void printMenuItem_Click(object sender, EventArgs e) {
      pictureView.print_Click(sender,e);
    }

    public void copyMenuItem_Click(object sender, EventArgs e) {
      pictureView.copyMenuItem_Click(sender,e);
    }

    public void cropMenuItem_Click(object sender, EventArgs e) {
      pictureView.cropMenuItem_Click(sender,e);
    }
    
    /// <summary>
    /// Reached only from fileMenu, the file button's drop-down.
    /// </summary>
    private void printPreviewMenuItem_Click(object sender, EventArgs e) {
      pictureView.printPreviewMenuItem_Click(sender,e);
    }
    
    private void printPageSetupMenuItem_Click(object sender, EventArgs e) {
      pictureView.printPageSetupMenuItem_Click(sender,e);
    }
    
    /// <summary>
    /// Reached only from the Edit menu, through its F2 shortcut or item.
    /// </summary>
    private void resizeMenuItem_Click(object sender, EventArgs e) {
      pictureView.resizeMenuItem_Click(sender,e);
    }
    
    /// <summary>
    /// Process.Start hands the URL string to the shell, which opens it in the default browser.
    /// </summary>
    private void mainHelpMenuItem_Click(object sender, EventArgs e) {
      Process.Start("http://www.velvetia.example/help/Picture/");
    }
    
    /// <summary>
    /// Subscribers are told before the picture changes, so handlers still see the old ImagePath and
    /// AlbumIndex.
    /// </summary>
    public EventHandler nextPicture_Click;
    private void nextPictureMenuItem_Click(object sender, EventArgs e) {
      // The delegate is null while nothing has subscribed, so it is checked before being called.
      if (nextPicture_Click != null) {
        nextPicture_Click(this, new EventArgs());
      }
      ChangePicture(1);
     }
    /// <summary>
    /// Raised before ChangePicture(-1), with the same timing as nextPicture_Click.
    /// </summary>
    public EventHandler previousPicture_Click;

    private void previousPictureMenuItem_Click(object sender, EventArgs e) {
      if (previousPicture_Click != null) {
        previousPicture_Click(this, new EventArgs());
      }
      ChangePicture(-1);
    }

    /// <summary>
    /// Keys other than the left and right arrows are ignored here.
    /// </summary>
    public void PictureWindow_KeyDown(object sender, KeyEventArgs e) {
      switch (e.KeyCode) {
        case Keys.Left:
          // The arrow keys step pictures directly, without raising nextPicture_Click or
          // previousPicture_Click.
          ChangePicture(-1);
          break;
        case Keys.Right:
          ChangePicture(1);
          break;
      }
    }

    private void PictureWindow_Load(object sender, System.EventArgs e) {
      // This repeats the sizing from the ImagePath setter without the existence check, so it
      // assumes pictureView.Image is not null when the form loads.
      Size wantSize = ((Image)pictureView.Image).Size;
      // Uses the same margins as the ImagePath setter: 20 off the width and 100 off the height of
      // the primary screen's working area.
      Size size = Geometry.FitSize(wantSize, new Size(Screen.PrimaryScreen.WorkingArea.Width - 20, Screen.PrimaryScreen.WorkingArea.Height - 100));
      this.SetClientSizeCore(size.Width, size.Height + toolBar.Height); // not sure about toolbar height, but WHATEVER.
    }
  }
}
