using System.Collections;
using bedrock.util;
namespace velvetia.util {
	/// <summary>
	/// Sorts the specified column of a System.Windows.Forms.ListView control.
	/// </summary>
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/util/ListViewSortManager.cs,v 1.1.1.1 2003/02/27 03:52:59 devuser Exp $")]
	public abstract class ListViewItemComparer : IComparer {
		/// <summary>
		/// Specifies the column to be sorted
		/// </summary>
		private int mColumn; 
		/// <summary>
		/// Specifies the order in which to sort (i.e. 'Ascending').
		/// </summary>
		private bool mAscending; 

		/// <summary>
		/// Method inherited from the IComparer interface.  It is called when the sorting 
		/// of an item is required.
		/// </summary>
		/// <param name="x">The first item to sort.</param>
		/// <param name="y">The second item to sort.</param>
		/// <returns>The result of the comparison. "1" if greater, "-1" if less and "0" if equal.</returns>
		public abstract int Compare(object x, object y); 

		/// <summary>
		/// Initializes a new instance of the ListViewItemComparer class.
		/// </summary>
		/// <param name="sortColumn">The column in which to base the sort on.</param>
		/// <param name="ascending">Whether or not to sort in ascending order.</param>
		public ListViewItemComparer(int sortColumn, bool ascending) {
			this.mColumn = sortColumn;
			this.mAscending = ascending;
		}
		
		/// <summary>
		/// Subclasses read these to pick the field and to flip the sign for descending order. Both
		/// are fixed at construction, so changing the sort column or direction means creating a new
		/// comparer.
		/// </summary>
		protected bool Ascending { get { return mAscending; } }
		protected int Column { get { return mColumn; } }
	}
}

namespace velvetia.util {
	using System;
	using System.Windows.Forms;

	/// <summary>
	/// Sorts a ListView with a ListViewItemComparer subclass built for (column, ascending); a
	/// click on a column sorts by it, a second click reverses the order.
	/// </summary>
	public class ListViewSortManager {
		private ListView mList;
		private Type mComparerType;
		private int mColumn;
		private SortOrder mOrder;

		public ListViewSortManager(ListView list, Type comparerType) {
			mList = list;
			mComparerType = comparerType;
			mList.ColumnClick += new ColumnClickEventHandler(this.ColumnClick);
		}

		public void Sort(int column, SortOrder order) {
			mColumn = column;
			mOrder = order;
			mList.ListViewItemSorter = (IComparer)Activator.CreateInstance(mComparerType, new object[] { column, order == SortOrder.Ascending });
			mList.Sort();
		}

		private void ColumnClick(object sender, ColumnClickEventArgs e) {
			bool flip = (e.Column == mColumn && mOrder == SortOrder.Ascending);
			Sort(e.Column, flip ? SortOrder.Descending : SortOrder.Ascending);
		}
	}
}
