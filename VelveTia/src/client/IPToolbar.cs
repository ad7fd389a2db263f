namespace velvetia.client
{
	using System.Drawing;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// A toolbar whose buttons show the images of an IPImageList, alpha channel and all, which
	/// the stock ImageList would flatten.
	/// </summary>
	[RCS("$Header$")]
	public class IPToolbar : ToolBar
	{
		private IPImageList mImages;

		public IPImageList ImageListWithAlpha
		{
			get { return mImages; }
			set { mImages = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (mImages == null)
				return;
			foreach (ToolBarButton button in Buttons) {
				if (button.ImageIndex < 0 || button.ImageIndex >= mImages.Count)
					continue;
				Bitmap image = mImages[button.ImageIndex];
				Rectangle r = button.Rectangle;
				e.Graphics.DrawImage(image, r.X + (r.Width - image.Width) / 2, r.Y + 3, image.Width, image.Height);
			}
		}
	}
}
