/*
 * A hand-painted horizontal slider: a gray wedge widening to the right, with a white thumb at the
 * current value. Mouse press, release and left-button drag turn the pointer's x into a value
 * through ValueFromX, which writes Value. The Value setter clamps to Minimum..Maximum and raises
 * Scroll on every set. Painting maps the value back to x through DisplayValue, using mRange, which
 * the Minimum and Maximum setters keep current.
 */
namespace velvetia.client
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using bedrock.util;

	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/IPTrackBar.cs,v 1.2 2003/03/04 20:37:04 devuser Exp $")]
	public class IPTrackBar : Control
	{
		public delegate void TrackbarScrollEventHandler(object source, EventArgs e);
		private TrackbarScrollEventHandler scrollHandler;
		public event TrackbarScrollEventHandler Scroll
		{
			// Synchronized instance accessors lock on this control, so concurrent add and remove
			// calls run one at a time.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add 
			{
				scrollHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove 
			{
				scrollHandler -= value;
			}
		}

		private Container components = null;
		/// <summary>
		/// Pixel margin at each end; a click inside it pins the value to Minimum or Maximum.
		/// </summary>
		private static int EndSize = 16;
		private PointF[] wedge = null;
		
		public IPTrackBar()
		{
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			ValueFromX(e.X);
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			ValueFromX(e.X);
			Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				ValueFromX(e.X);
				Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
		}

		// Converts a value on the control to a trackbar range value.
		private void ValueFromX(int x)
		{
			// Outside the min and max size ?
			if (x < EndSize)
				Value = mMinimum;
			else if (x > Width - EndSize)
				Value = mMaximum;
			else 
			{
				// Otherwise normalize between the limits
				float astep = (float)(x - EndSize) / (float)(Width - (EndSize * 2));
				// With Width 232, the usable track is 200 px; x=116 gives astep 0.5, so a 0..100
				// range yields Value 50. The cast truncates toward zero.
				Value = (int)(astep * (mMaximum - mMinimum)) + mMinimum;
			}
		}
		
		// Converts a value of the trackbar to a spot on the control.
		private int DisplayValue
		{
			get 
			{
				// This is the inverse of ValueFromX: value 50 of range 100 at Width 232 gives 16 +
				// 0.5*200 = 116.
				int pos = EndSize + (int)(((float)(mValue - mMinimum) / (float)mRange) * ((float)Width - (float)(EndSize + EndSize)));
				return (pos);
			}
		}

		/// <summary>
		/// Updates any registered contols
		/// </summary>
		// Paints a wedge growing to the right, for the size, and the thumb at the value.
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(BackColor);
			int mid = Height / 2;
			// The wedge's tip sits at the left margin at mid-height, and its right edge spans half
			// the control's height.
			wedge = new PointF[] { new PointF(EndSize, mid), new PointF(Width - EndSize, mid - Height / 4), new PointF(Width - EndSize, mid + Height / 4) };
			g.FillPolygon(Brushes.DarkGray, wedge);
			// An 8 px wide thumb centred on the value's x position.
			Rectangle thumb = new Rectangle(DisplayValue - 4, 2, 8, Height - 5);
			g.FillRectangle(Brushes.White, thumb);
			g.DrawRectangle(Pens.DimGray, thumb);
			base.OnPaint(e);
		}

		private void UpdateScroll()
		{
			if (scrollHandler != null)
				scrollHandler(this, new EventArgs());
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		public int Maximum
		{
			get
			{
				return mMaximum;
			} 
			set
			{
				mMaximum = value;
				// The current value is not re-clamped when a limit changes.
				mRange = mMaximum - mMinimum;
			}
		}

		public int Minimum
		{
			get
			{
				return mMinimum;
			} 
			set
			{
				mMinimum = value;
				mRange = mMaximum - mMinimum;
			}
		}

		public int Value
		{
			get
			{
				return mValue;
			} 
			set
			{
				// Scroll fires even when the clamped value equals the old one.
				mValue = (value < mMinimum) ? mMinimum : ((value > mMaximum) ? mMaximum : value);
				UpdateScroll();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		
		private int mRange = 0;
		private int mMaximum = 0;
		private int mMinimum = 0;
		private int mValue = 0;
	}
}
