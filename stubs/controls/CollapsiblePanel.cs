// Stand-in for Salamander.Windows.Forms' collapsible panels: a bar that stacks panels, each with
// a gradient title bar whose click collapses it to the title or expands it again.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Salamander.Windows.Forms
{
	public enum PanelState
	{
		Maximised, Minimised
	}

	/// <summary>Stacks its panels top to bottom, Border from its edges and Spacing apart.</summary>
	public class CollapsiblePanelBar : Panel, ISupportInitialize
	{
		int mBorder = 8;
		int mSpacing = 8;

		public int Border
		{
			get { return mBorder; }
			set { mBorder = value; }
		}

		public int Spacing
		{
			get { return mSpacing; }
			set { mSpacing = value; }
		}

		public void BeginInit() { }
		public void EndInit() { }

		/// <summary>Restacks the panels in their order on screen after one changed its height.</summary>
		internal void Restack()
		{
			Control[] panels = new Control[Controls.Count];
			Controls.CopyTo(panels, 0);
			int[] tops = new int[panels.Length];
			for (int i = 0; i < panels.Length; i++)
				tops[i] = panels[i].Top;
			Array.Sort(tops, panels);
			int y = mBorder;
			foreach (Control panel in panels)
			{
				panel.SetBounds(mBorder, y, Width - 2 * mBorder, panel.Height);
				y = panel.Bottom + mSpacing;
			}
			// Lets the owner share out the freed height as it does on a resize.
			OnResize(EventArgs.Empty);
		}
	}

	public class CollapsiblePanel : Panel
	{
		const int TitleHeight = 24;

		string mTitleText = "";
		Font mTitleFont = Control.DefaultFont;
		Color mTitleFontColour = Color.Black;
		Color mStartColour = Color.White;
		Color mEndColour = Color.White;
		Image mImage;
		PanelState mState = PanelState.Maximised;
		int mExpandedHeight;

		public CollapsiblePanel()
		{
			SetStyle(ControlStyles.ResizeRedraw, true);
		}

		public string TitleText { get { return mTitleText; } set { mTitleText = value; Invalidate(); } }
		public Font TitleFont { get { return mTitleFont; } set { mTitleFont = value; Invalidate(); } }
		public Color TitleFontColour { get { return mTitleFontColour; } set { mTitleFontColour = value; Invalidate(); } }
		public Color StartColour { get { return mStartColour; } set { mStartColour = value; Invalidate(); } }
		public Color EndColour { get { return mEndColour; } set { mEndColour = value; Invalidate(); } }
		public Image Image { get { return mImage; } set { mImage = value; Invalidate(); } }

		/// <summary>Minimised leaves only the title bar; Maximised gives back the height it had.</summary>
		public PanelState PanelState
		{
			get { return mState; }
			set
			{
				if (value == mState)
					return;
				mState = value;
				if (mState == PanelState.Minimised)
				{
					mExpandedHeight = Height;
					Height = TitleHeight;
				}
				else
					Height = mExpandedHeight;
				Invalidate();
				if (Parent is CollapsiblePanelBar)
					((CollapsiblePanelBar)Parent).Restack();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle title = new Rectangle(0, 0, Width, TitleHeight);
			using (LinearGradientBrush brush = new LinearGradientBrush(title, mStartColour, mEndColour, LinearGradientMode.Horizontal))
				e.Graphics.FillRectangle(brush, title);
			int x = 4;
			if (mImage != null)
			{
				e.Graphics.DrawImage(mImage, x, (TitleHeight - mImage.Height) / 2, mImage.Width, mImage.Height);
				x += mImage.Width + 4;
			}
			using (Brush text = new SolidBrush(mTitleFontColour))
				e.Graphics.DrawString(mTitleText, mTitleFont, text, x, (TitleHeight - mTitleFont.Height) / 2);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Left && e.Y < TitleHeight)
				PanelState = mState == PanelState.Maximised ? PanelState.Minimised : PanelState.Maximised;
		}
	}
}
