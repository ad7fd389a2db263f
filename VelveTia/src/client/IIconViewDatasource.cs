namespace velvetia.client
{
	using System.Drawing;
	using bedrock.util;

	/// <summary>What an icon view shows: the icons, their captions, tips and paths.</summary>
	[RCS("$Header$")]
	public interface IIconViewDatasource
	{
		int IconCount();
		Bitmap IconImage(int index);
		bool IconIsHighlighted(int index);
		string IconCaption(int index);
		bool IconIsMissing(int index);
		string ImagePath(int index);
		void SetIconCaption(int index, string caption);
		bool CanEditCaption(int index);
		string Tip(int index);
	}
}
