namespace velvetia.client {
	
	using System;
	using System.Windows.Forms;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	
	using bedrock.util;
	
	/// <summary>
	/// Implementation of a Splitter that paints a gradient as its background and 
	/// two lines in the center.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/IPSplitter.cs,v 1.1.1.1 2003/02/27 03:52:18 cvsuser Exp $")]
	public class IPSplitter : Splitter
	{
		private bool mDragging = false;
		private bool mIsHorizontal;
		
		private Point mDownOffset;
		private Control mBelow;
		private Control mAbove;

		/// <summary>
		/// Initializes a new instance of IPSplitter.
		/// </summary>
		public IPSplitter() : base() 
		{
		}
		
		/// <summary>
		/// Paints the background and two black lines in the center of component.
		/// </summary>
		/// <param name="pe"></param>
		protected override void OnPaint(PaintEventArgs pe)
		{
			Rectangle paintbounds = new Rectangle(0, 0, Width, Height);
			Color start = Color.White;
			Color end = Color.FromArgb(199, 200, 214);
			// While dragging, the gradient colours are swapped.
			if (mDragging) {
				Color temp = start;
				start = end;
				end = temp;
			}
			// The gradient runs across the splitter's thickness: a splitter wider than it is tall
			// gets a vertical gradient.
			using (Brush brush = new LinearGradientBrush(paintbounds, start, end, 
					mIsHorizontal ? LinearGradientMode.Vertical : 
					LinearGradientMode.Horizontal)) {
				pe.Graphics.FillRectangle(brush, paintbounds);
			}
			Color c = Color.FromArgb(142, 149, 162);
			Pen pen = new Pen(c);
			// We want to draw the two lines in the center

			int halfWidth = Width / 2;
			int halfHeight = Height / 2;
			int len = 10;
			// The grip is drawn along the longer side as two 10-pixel grooves, each a white line
			// with a grey line offset by one pixel. Example: 200 by 6 gives rows 1 to 4, from x
			// 95.
			if (halfWidth > halfHeight) {
				int y = halfHeight - 2;				
				int x = halfWidth - len / 2;
				// draw white bevel
				pe.Graphics.DrawLine(Pens.White, x, y, x + len, y);
				y++;
				pe.Graphics.DrawLine(pen, x + 1, y, x + len + 1, y);
				y++;
				pe.Graphics.DrawLine(Pens.White, x, y, x + len, y);
				y++;
				pe.Graphics.DrawLine(pen, x + 1, y, x + len + 1, y);
				y++; 
			} else {
				int x = halfWidth - 2;
				int y = halfHeight - len / 2;
				pe.Graphics.DrawLine(Pens.White, x, y, x, y + len);
				x++;
				pe.Graphics.DrawLine(pen, x, y + 1, x, y + len + 1);
				x++;
				pe.Graphics.DrawLine(Pens.White, x, y, x, y + len);
				x++;
				pe.Graphics.DrawLine(pen, x, y + 1, x, y + len + 1);
				x++; 
			}
			pen.Dispose();
		}

		protected override void OnResize(EventArgs e)
		{
			// Orientation follows the shape and is recomputed on every resize.
			mIsHorizontal = Width > Height;
			Invalidate();
		}
	
		/// <summary>
		/// Starts a drag between the controls on either side, found by the edges that touch this
		/// splitter.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs args)
		{
			mAbove = mBelow = null;
			foreach (Control c in Parent.Controls) {
				if (mIsHorizontal ? c.Bottom == Top : c.Right == Left)
					mAbove = c;
				if (mIsHorizontal ? c.Top == Bottom : c.Left == Right)
					mBelow = c;
			}
			if (mAbove == null || mBelow == null)
				return;
			mDownOffset = new Point(args.X, args.Y);
			mDragging = true;
			base.SuspendLayout();
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs args)
		{
			mDragging = false;
			Invalidate();	
			base.ResumeLayout();
		}
	
		protected override void OnMouseMove(MouseEventArgs args)
		{
			if (mDragging) {
				int newX = base.Location.X;
				int newY = base.Location.Y;
				if (mIsHorizontal) {
					// Movement is measured from the offset where the mouse was pressed.
					int deltaY = args.Y - mDownOffset.Y;
					if (deltaY != 0) {
						newY += deltaY;
						// Clamped so that mAbove keeps at least MinSize and the far side keeps at
						// least MinExtra. Only mAbove is resized here.
						if (newY < mAbove.Top + MinSize)
							newY = mAbove.Top + MinSize;
						if (newY > mBelow.Bottom - Height - MinExtra)
							newY = mBelow.Bottom - Height - MinExtra;	
						mAbove.Size = new Size(mAbove.Width, newY - mAbove.Location.Y);
					}
				} else {
					int deltaX = args.X - mDownOffset.X;
					if (deltaX != 0) {
						newX += deltaX;
						if (newX < mAbove.Left + MinSize)
							newX = mAbove.Left + MinSize;
						if (newX > mBelow.Right - Width - MinExtra)
							newX = mBelow.Right - Width - MinExtra;	
						mAbove.Size = new Size(newX - mAbove.Location.X, mAbove.Height);
					}
				}
			}
		}
	}
}
