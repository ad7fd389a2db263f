namespace velvetia.client {
	using System.Drawing;
	using System.Collections;
	
	using bedrock.util;

	/// <summary>
	/// An ImageList specifically for the use in the AlbumBrowserTree.
	/// </summary>
	public class IPImageList
	{
		private Size mImageSize;
		private ArrayList images = new ArrayList();

		/// <summary>
		/// Initializes a new instance of IPImageList
		/// </summary>
		public IPImageList()
		{
		}

		/// <summary>
		/// Adds a bitmap to the list.
		/// </summary>
		/// <param name="bmp">The image to add.</param>
		public void Add(Bitmap bmp)
		{
			// Stores the reference as given, null included. The list neither copies nor disposes
			// bitmaps.
			images.Add(bmp);
		}

		/// <summary>
		/// Gets the image at the specified index.
		/// </summary>
		/// <param name="index">The index of the image to get.</param>
		/// <returns>The image at that index in the list.</returns>
		public Bitmap this[int index] 
		{
			get 
			{ 
				// An index outside 0..Count-1 throws ArgumentOutOfRangeException.
				return (Bitmap)images[index]; 
			}
		}

		/// <summary>
		/// The number of images in the list.
		/// </summary>
		public int Count
		{
			get 
			{ 
				return images.Count; 
			}
		}
		

		/// <summary>
		/// The size of the images in the list.
		/// </summary>
		public Size ImageSize
		{
			set 
			{ 
				// The value is only stored. Add does not check or scale bitmaps to this size.
				mImageSize = value; 
			}
			get 
			{ 
				return mImageSize; 
			}
		}
	}	
}
