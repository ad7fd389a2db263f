/*
 * Represents one shared file as a file element in velvetia:files, keeping owner, name, sizes,
 * dates, caption and deleted or hidden flags as XML attributes. Local and remote paths come from
 * the parent FilesElement's album plus owner and name, and are cached on first use. Thumbnails
 * load lazily from a hidden .thumb.jpg beside the file, are generated from the image when absent,
 * or fall back to an icon. Elements sort newest first by LastMod, and the deletion methods change
 * the flags and remove the file and its thumbnail from disk.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Diagnostics;

using jabber.protocol;

using bedrock.util;

using velvetia.util;

namespace velvetia.protocol {

    [RCSAttribute("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/protocol/FileElement.cs,v 1.10 2003/05/17 01:51:54 devuser Exp $")]
    public class FileElement : Element, IComparable {
    
        //
        // static members
        //
        
        public const int THUMBNAIL_SIZE = 256;
                
        //
        // instance fields
        //
        
        Bitmap          mThumbnail;
        /// <summary>
        /// True when Thumbnail holds an icon or the stock image rather than a real thumbnail.
        /// </summary>
        bool            mMissingThumbnail;
        
        /// <summary>
        /// MinValue means "not parsed yet"; the getters fill these from attributes, and the setters
        /// reset them.
        /// </summary>
        DateTime        mLastMod = DateTime.MinValue;
        DateTime        mCaptionDate = DateTime.MinValue;
        
        /// <summary>
        /// Each is computed once and kept; none is recomputed if owner, name or the parent album
        /// change later.
        /// </summary>
        string mKey = null;// instance.caching
        string mCaption = null;// instance.caching
        string mFullPath = null;// instance.caching
        string mRelPath = null;// instance.caching
        
        /////////////
        // constructors
        
        public FileElement(XmlDocument doc)
            : base("file", "velvetia:files", doc)
        {}

        public FileElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
            : base(prefix, qname, doc)
        {}

        public FileElement(string owner, string name, XmlDocument doc) : this(doc) {
            SetAttribute("owner", owner);
            SetAttribute("name", name);
        }

        //
        // accessors
        //
        
        public string Filename {
            get { return GetAttribute("name"); }
        }
        
        public string Owner {
            get { return GetAttribute("owner"); }
        }

        /// <summary>
        /// Example: owner o1 and name pic.jpg give "o1/pic.jpg".
        /// </summary>
        public string Key {
            get {
                if (mKey == null)
                    mKey = Owner + "/" + Filename;
                return mKey;
            }
        }
        
        // size (from xml, not actual)
        
        public long FileSize {
            get { string val = GetAttribute("size");
                // GetAttribute returns an empty string for a missing attribute, which reads as 0.
                // Any other text that is not a number makes Int64.Parse throw.
                return (val.Length==0) ? 0 : Int64.Parse(val); }
            set { SetAttribute("size", value.ToString()); }
        }
        
        // actual size in bytes on filesystem

        public long ActualSize {
            get { try {
                        // Unlike FileSize, a missing or malformed value reads as 0 instead of
                        // throwing.
                        return Int64.Parse(GetAttribute("actualsize"));
                    } catch {
                        return 0;
                    }
                  }
            set { SetAttribute("actualsize", value.ToString()); }
        }
        
        // lastmod from xml datagram

        public DateTime LastMod {
            get {
                if (mLastMod == DateTime.MinValue)
                    mLastMod = DateTime.Parse(GetAttribute("lastmod"));
                return mLastMod;
            }
            set {
                mLastMod = DateTime.MinValue;
                // Stored as UTC in the universal sortable format; the cache is cleared so the next
                // get parses the stored text.
                SetAttribute("lastmod", value.ToUniversalTime().ToString("u"));
            }
        }

        // get actual size from filesystem

        public bool UpdateActualSize() {
            // Returns true only when the on-disk length differs from the recorded actualsize, and
            // a missing file records 0. Example: recorded 500 and file now 800 stores 800 and
            // returns true.
            try {
                long asWas = this.ActualSize;
                FileInfo f = new FileInfo(FullPath);
                long asNow = f.Exists ? f.Length : 0;
                ActualSize = asNow;
                return (asWas != asNow);
            } catch (System.ArgumentException) {
                // A path FileInfo rejects leaves actualsize unchanged and reports no change.
                Debug.WriteLine("bad characters in path: " + FullPath);
                return false;
            }
        }
        
        // is file filesize w/ actualsize?

        public bool IsComplete {
            get {
                // Both sizes read 0 when absent, so a deleted file, whose size attributes are
                // removed, counts as complete.
                return ActualSize == FileSize;
            }
        }
        
        // did we have to use a generic bitmap as this file's icon?
        
        public bool MissingThumbnail {
            get { return mMissingThumbnail; }
        }

        // parentage

        public AlbumElement Album {
            get { return Files.Album; }
        }
        
        public FilesElement Files {
            // A plain cast of the parent, so Files, Album, FullPath and RelPath all need this
            // element to sit inside a FilesElement.
            get { return (FilesElement)this.ParentNode; }
        }
        
        //
        // path insulation layer
        //
        
        // local path
        
        public string FullPath {
            get {
                if (mFullPath == null)
                    mFullPath = System.IO.Path.Combine(
                        System.IO.Path.Combine(Album.Dir, Owner), Filename);
                return mFullPath;
            }
        }
        
        // remote path
        
        public string RelPath {
            get {
                if (mRelPath==null)
                    mRelPath = Album.Key + "/" + Key;
                return mRelPath;
            }
        }
        
        // filesystem-specific path to cached thumbnail
        
        string ThumbPath {
            // Only the last extension is replaced, so pic.png becomes pic.thumb.jpg in the same
            // folder.
            get { return System.IO.Path.ChangeExtension(FullPath, ".thumb.jpg"); }
        }

        //
        // thumbnails and icons
        //

        // dispose of our thumbnail
        
        public void DisposeThumbnail() {
            if (mThumbnail != null) {
                // The next Thumbnail read rebuilds it through cacheThumbnail.
                mThumbnail.Dispose();
                mThumbnail = null;
            }
        }
        
        // delete cached thumbnail file from filesystem and dispose of
        // our thumbnail.
        public void UncacheThumbnail() {
            IO.SafeDelete(ThumbPath);
            DisposeThumbnail();
        }

        //
        // if possible, load our bitmap from disk.
        // if we have no cached thumbnail (on disk or in memory), ...
        //    if it's a file that exists, get the icon
        //    otherwise, get the generic icon
        // also, set MissingThumbnail to true if there is no file
        //
        
        private void cacheThumbnail() {
            String tp = ThumbPath;
            FileInfo fi = new FileInfo(tp);
            if (fi.Exists) {
                Thumbnail = IO.LoadBitmap(tp);
                // A cached file that fails to load is deleted and the method calls itself once
                // more; with the file gone, that call takes the generate branch.
                if (mThumbnail == null) {
                    // error loading thumbnail, delete it.
                    Debug.WriteLine("bad thumbnail at " + this.ThumbPath);
                    IO.SafeDelete(ThumbPath);
                    cacheThumbnail();
                } else
                    mMissingThumbnail = false;
            } else {
                // need to create one:
                try {
                    Bitmap b;
                    // The lock is held only while the source bitmap is constructed, not while it
                    // is scaled or saved.
                    lock (AtomicFileStream.FileLock) {
                        b = new Bitmap(FullPath);
                    }

                    // Fitted into a THUMBNAIL_SIZE square and drawn with high-quality bicubic
                    // smoothing onto a premultiplied-alpha canvas.
                    Size s = Geometry.FitSize(b.Size, new Size(THUMBNAIL_SIZE, THUMBNAIL_SIZE));
                    Bitmap thumb = new Bitmap(s.Width, s.Height,
                                           PixelFormat.Format32bppPArgb);
                    
                    
                    Graphics g = Graphics.FromImage(thumb);
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    
                    g.DrawImage(b, Geometry.FitSizeCenteredIn(b.Size, new Rectangle(0, 0, s.Width, s.Height)));
                    g.Dispose();
                    
                    thumb.Save(tp, ImageFormat.Jpeg);
                    
                    // Saved as JPEG beside the file and marked hidden, so later loads take the
                    // cached branch.
                    File.SetAttributes(tp, FileAttributes.Hidden);
                    
                    b.Dispose();
                    b = null;
                    
                    Thumbnail = thumb;
                    mMissingThumbnail = false;
                } catch {
                    // gdi can't handle it.  do other stuff that's less famous			

                    mMissingThumbnail = true;
                    // Any failure above, including a file that is not an image, lands here.
                    // Nothing is written to disk, so the next uncached load tries again. An
                    // existing file shows the bitmap from IO.ExtractIconAsBitmap, and a missing
                    // one shows the embedded Missing image.
                    if (new System.IO.FileInfo(FullPath).Exists)
                        Thumbnail = IO.ExtractIconAsBitmap(FullPath);
                    else
                        Thumbnail = IO.ResourceBitmapNamed("img.Missing.png");
                }
            
            }
            
        } // CacheThumbnail
        
        // accessors for thumbnail
        
        public Bitmap Thumbnail {
            get {
                if (mThumbnail==null)
                    cacheThumbnail();
                return mThumbnail;
            }
            set {
                mThumbnail = value;
            }
        }

        //
        // IComparable interface
        //
        // files compare to each other by time of most recent
        // modifications.  more recently-modified files collate towards
        // the front/beginning of an ordered file listing.
        //

        public int CompareTo(object o) {
            // Negated so a later LastMod sorts first: a newer file compared with an older one
            // returns a negative value. An argument that is not a FileElement makes the cast
            // throw.
            return -LastMod.CompareTo(((FileElement)o).LastMod);
        }

        //
        // "New" marking...
        //
        
        public bool SeenSinceLastmod {
            get {
                // Asks the shared LastSeenManager instance about RelPath together with the current
                // LastMod.
                return LastSeenManager.Instance().Seen(RelPath, LastMod);
            }
        }
        
        //
        // captions
        //

        public string Caption {
            get {
                if (mCaption == null) {
                    mCaption = GetAttribute("caption");
                    // An empty attribute counts as no caption; because the cache stays null, the
                    // attribute is read again on every get.
                    if (mCaption == null || mCaption.Length == 0)
                        mCaption = null;
                }
                return mCaption;
            }
            set {
                mCaption = value;
                // Any non-null caption, even an empty one, stamps CaptionDate with the current
                // time; null removes both the caption and its date.
                if (value != null) {
                    SetAttribute("caption", mCaption);
                    CaptionDate = DateTime.Now;
                }
                else {
                    RemoveAttribute("caption");
                    CaptionDate = DateTime.MinValue;
                }
            }
        }

        public DateTime CaptionDate {
            get {
                // MinValue also means unset, so a missing attribute is looked up again on every
                // read.
                if (mCaptionDate == DateTime.MinValue) {
                    String attrVal = GetAttribute("captiondate");
                    if (attrVal!=null && attrVal.Length>0)
                        mCaptionDate = DateTime.Parse(attrVal);
                }
                return mCaptionDate;
            }
            set {
                mCaptionDate = DateTime.MinValue;
                // ``null'' means epoch start...
                if (value == DateTime.MinValue)
                    RemoveAttribute("captiondate");
                else
                    SetAttribute("captiondate", value.ToUniversalTime().ToString("u"));
            }
        }

        //
        // deletion
        //

        public void DeleteFilesystemStuff() {
            UncacheThumbnail();
            IO.SafeDelete(FullPath);
        }

        public void DeleteFile() {
            // The flag goes first, which drops the size attributes; then the files leave the disk;
            // then LastMod is set to now, so the deletion sorts as the newest change.
            Deleted = true;
            DeleteFilesystemStuff();
            LastMod = DateTime.Now;
        }
        
        public bool Deleted {
            get {
                // A missing attribute reads as an empty string, so only the exact text true
                // counts.
                return GetAttribute("deleted").Equals("true");
            }
            set {
                if (value) {
                    SetAttribute("deleted", "true");
                    // Without these attributes, FileSize and ActualSize read 0.
                    RemoveAttribute("size");
                    RemoveAttribute("actualsize");
                }
                else
                    RemoveAttribute("deleted");
            }
        }

        public void HideFile() {
            // Unlike DeleteFile, this leaves LastMod and the size attributes as they are.
            Hidden = true;
            DeleteFilesystemStuff();
        }
        
        public bool Hidden {
            get {
                return GetAttribute("hidden").Equals("true");
            }
            set {
                if (value)
                    SetAttribute("hidden", "true");
                else
                    RemoveAttribute("hidden");
            }
        }

        public bool Invisible {
            // A file named exactly Comment.xml is invisible as well.
            get { return (Deleted || Hidden || "Comment.xml".Equals(Filename)); }
        }

        public bool Available {
            // Needs the full size on disk and neither the hidden nor the deleted flag.
            get { return (IsComplete && !Hidden && !Deleted); }
        }
    } // FileElement

}
