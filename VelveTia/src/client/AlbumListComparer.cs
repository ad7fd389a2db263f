/*
 * Orders album rows of a ListView by one column. Each row's Tag holds an AlbumElement, and Compare
 * picks the field that matches the column fixed at construction. The sign of the result is flipped
 * when the order is descending.
 */
namespace velvetia.client
{
	using System;
	using velvetia.util ;
	using velvetia.protocol;

	public class AlbumListComparer : ListViewItemComparer
	{
		public AlbumListComparer(int sortColumn, bool ascending) : base(sortColumn, ascending) { }

		public override int Compare( Object x, Object y )
		{
			AlbumElement itemA, itemB;
			int  comparison;

			// Get the albums to compare.
			itemA = (AlbumElement) ((System.Windows.Forms.ListViewItem)x).Tag;
			// Both arguments must be ListViewItems whose Tag is an AlbumElement; anything else
			// makes a cast throw.
			itemB = (AlbumElement) ((System.Windows.Forms.ListViewItem)y).Tag;

			/* Perform the sort -- Resulting in -1, 0 or 1. */
			switch (this.Column) {
				case 0: // Last Modified
					comparison = DateTime.Compare(itemA.LastMod, itemB.LastMod);
					break;
				case 1: // name
					comparison = itemA.AlbumName.CompareTo(itemB.AlbumName);
					break;
				case 2: // Owner
					comparison = itemA.Owner.CompareTo(itemB.Owner);
					break;
				case 3: // Members
					comparison = itemA.MemberCount.CompareTo(itemB.MemberCount);
					break;
				case 4: // Media Files
					comparison = itemA.FileCount.CompareTo(itemB.FileCount);
					break;
				case 5: // Date
					comparison = DateTime.Compare(itemA.LastMod, itemB.LastMod);
					break;
				// An unknown column index makes every pair compare equal.
				default:
					comparison = 0;
					break;
			}

			// return the result
			return ( Ascending ? comparison : -comparison );
		}
	}
}
