namespace velvetia.client
{
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// The base of the views AlbumView swaps in (icons, film strip, invitation): a control
	/// showing a datasource, which handles keys and selection as it sees fit.
	/// </summary>
	[RCS("$Header$")]
	public class AlbumViewType : UserControl
	{
		private IIconViewDatasource mDatasource;

		/// <summary>With no album (null), a view that is its own datasource shows its empty set.</summary>
		public virtual IIconViewDatasource Datasource
		{
			get { return mDatasource; }
			set {
				mDatasource = (value == null) ? this as IIconViewDatasource : value;
				Invalidate();
			}
		}

		public virtual void ProcessKey(Keys key) {}
		public virtual void SelectIndex(int index) {}
		public virtual void ClearSelection() {}
	}
}
