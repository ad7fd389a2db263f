/*
 * Buffers a file in memory so the disk is touched only in short bursts, each taken under the
 * shared static FileLock. The read constructor loads the whole file. The write constructor keeps
 * the first offset bytes of the existing file and positions the stream after them. In writing
 * mode, Close writes the whole buffer over the file in one step; a reading stream never writes
 * back.
 */
using System;
using System.IO;
using bedrock.util;

namespace velvetia.util {
  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/util/AtomicFileStream.cs,v 1.1.1.1 2003/02/27 03:52:57 devuser Exp $")]
  public class AtomicFileStream : MemoryStream {
    string mPath;
    Mode mMode;

    static object mFileLock = new object();

    public static object FileLock { get { return mFileLock; } }

    public enum Mode { Reading, Writing }
    
    public AtomicFileStream (string path) {
      mMode = Mode.Reading;
      mPath = path;
      FileInfo finfo = new FileInfo(path);
      if (!finfo.Exists)
        throw new FileNotFoundException("File Not Found", path);
      // SetLength comes first so the internal buffer is at least the file's size. GetBuffer then
      // exposes that array directly for the read.
      SetLength(finfo.Length);
      lock (FileLock) {
        FileStream fs = finfo.OpenRead();
        fs.Read(GetBuffer(),0,(int)finfo.Length);
        fs.Close();
      }
    }

    public AtomicFileStream (string path, long offset) {
      mMode = Mode.Writing;
      mPath = path;
      // An offset of zero starts with an empty stream and needs no existing file. Close then
      // replaces the file's whole content.
      if (offset == 0)
        return;
      if (offset < 0)
        throw new IndexOutOfRangeException("AtomicFileStream offset must be >= 0.");
      if (offset > 0) { 
        FileInfo finfo = new FileInfo(path);
        if (!finfo.Exists)
          throw new FileNotFoundException("AtomicFileStream File Not Found: " + path);
        if (offset > finfo.Length)
          throw new IndexOutOfRangeException("AtomicFileStream offset out of range:" + offset + " > " + finfo.Length);
        SetLength(offset);
        lock (FileLock) {
          FileStream fs = finfo.OpenRead();
          fs.Read(GetBuffer(),0,(int)offset);
          fs.Close();
        }
        // Writes continue from the offset. Bytes of the old file past the offset are dropped when
        // the stream is closed.
        Position = offset;
      }
    }

    public override void Close() {
      if (mMode == Mode.Writing) {
        FileInfo finfo = new FileInfo(mPath);
        // The parent directory is created if missing, so writing to a new folder path succeeds.
        if (!finfo.Directory.Exists)
          Directory.CreateDirectory(finfo.Directory.FullName);
        lock (FileLock) {
          // FileMode.Create truncates the file, so it ends with exactly the stream's content.
          FileStream fs = new FileStream(mPath,FileMode.Create);
          this.WriteTo(fs);
          fs.Close();
        }
      }
      mPath = null;
      base.Close();
    }
  }
}
