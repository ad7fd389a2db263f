/*
 * Static helpers for image layout. They scale a size to fit a box while keeping its aspect ratio,
 * center the result in the box, and pick a centered crop with the box's aspect ratio. All results
 * are integers, and the divisions truncate.
 */
using System;
using System.Drawing;

namespace velvetia.util {
  public class Geometry {
    private Geometry() { }

    /// <summary>
    /// Accepts corners in any order. For example, (5,8) and (2,3) give x 2, y 3, width 3 and height
    /// 5.
    /// </summary>
    public static Rectangle RectangleFromPoints(Point p1, Point p2) {
      int x1 = Math.Min(p1.X,p2.X);
      int y1 = Math.Min(p1.Y,p2.Y);
      return new Rectangle(x1,y1,Math.Max(p1.X,p2.X)-x1,Math.Max(p1.Y,p2.Y)-y1);
    }

    public static Size MultiplySize(Size aSize, float mul) {
      return new Size((int)(aSize.Width*mul), (int)(aSize.Height*mul));
    }

    public static Rectangle UnionRect(Rectangle r1, Rectangle r2) {
      int l = Math.Min(r1.Left,r2.Left);
      int t = Math.Min(r1.Top,r2.Top);
      int r = Math.Max(r1.Right,r2.Right);
      int b = Math.Max(r1.Bottom,r2.Bottom);
      return new Rectangle(l,t,r-l,b-t);      
    }

    /// <summary>
    /// Only shrinks, keeping the aspect ratio. For example, 400x300 into 200x200 gives fitX 2 and
    /// fitY 1.5, so width limits the result to 200x150. A size already inside the box is returned
    /// unchanged.
    /// </summary>
    public static Size FitSize(Size aSize, Size fit) {
      float fitX = (float)aSize.Width/(float)fit.Width;
      float fitY = (float)aSize.Height/(float)fit.Height;
      if (fitX <= 1 && fitY <= 1) 
        return aSize;
      if (fitY > fitX) 
        return new Size(fit.Height*aSize.Width/aSize.Height, fit.Height);
      return new Size(fit.Width,fit.Width*aSize.Height/aSize.Width);
    }

    /// <summary>
    /// Same scaling without the already-fits shortcut, so small sizes are enlarged until they touch
    /// the box. For example, 100x50 into 200x200 gives fitX 0.5 and fitY 0.25, so the result is
    /// 200x100.
    /// </summary>
    public static Size FitFillSize(Size aSize, Size fit) {
      float fitX = (float)aSize.Width/(float)fit.Width;
      float fitY = (float)aSize.Height/(float)fit.Height;
      if (fitY > fitX) 
        return new Size(fit.Height*aSize.Width/aSize.Height, fit.Height);
      return new Size(fit.Width,fit.Width*aSize.Height/aSize.Width);
    }

    public static Rectangle FitSizeCenteredIn(Size aSize, Rectangle toFitRect) {
      Size resizeTo = FitSize(aSize, toFitRect.Size);
      Point p = new Point(toFitRect.X,toFitRect.Y);
      // Offsets are added only when the scaled size is smaller than the box, and each is half the
      // leftover space, truncated.
      if (toFitRect.Height > resizeTo.Height)
        p.Y += (toFitRect.Height - resizeTo.Height) / 2;
      if (toFitRect.Width > resizeTo.Width)
        p.X += (toFitRect.Width - resizeTo.Width) / 2;
      return new Rectangle(p,resizeTo);
    }

    public static Rectangle FitFillSizeCenteredIn(Size aSize, Rectangle toFitRect) {
      Size resizeTo = FitFillSize(aSize, toFitRect.Size);
      Point p = new Point(toFitRect.X,toFitRect.Y);
      if (toFitRect.Height > resizeTo.Height)
        p.Y += (toFitRect.Height - resizeTo.Height) / 2;
      if (toFitRect.Width > resizeTo.Width)
        p.X += (toFitRect.Width - resizeTo.Width) / 2;
      return new Rectangle(p,resizeTo);
    }

    /// <summary>
    /// Returns the largest region of aSize, centered, with the box's aspect ratio; the box's
    /// position is ignored. For example, 400x300 with a 100x100 box gives fitX 4 and fitY 3, so
    /// width becomes 300 and the result is (50,0,300,300).
    /// </summary>
    public static Rectangle ZoomSizeCenteredIn(Size aSize, Rectangle toZoomRect) {
      int width = aSize.Width;
      int height = aSize.Height;
      float fitX = (float)width/(float)toZoomRect.Width;
      float fitY = (float)height/(float)toZoomRect.Height;
      if (fitY > fitX) 
        height = width * toZoomRect.Height / toZoomRect.Width;
      else 
        width = height * toZoomRect.Width / toZoomRect.Height;
      return new Rectangle((aSize.Width-width)/2,(aSize.Height-height)/2,width,height);
    }

    /// <summary>
    /// If the square is larger than s, the offsets come out negative.
    /// </summary>
    public static Rectangle CenterSquare(Size s, int square) {
      return new Rectangle((s.Width-square)/2, (s.Height-square)/2, square, square); 
    }
  }
}
