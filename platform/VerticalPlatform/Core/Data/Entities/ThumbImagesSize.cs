/*
 * Many names share numbers, so Extralarge equals Size105 and Lite equals Tiny_Size_50.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Sizes of content images.</summary>
	public enum ThumbImagesSize
	{
		NoImage = 0,
		NoThumbMediaImage = 0,
		None = 0,
		Medium = 1,
		_200X150 = 2,
		Small = 3,
		Large = 1001,
		Width120 = 901,
		Width145 = 902,
		Thumbnail = 1002,
		Size105 = 1003,
		Tiny_Size_50 = 1004,
		_125 = 1005,
		/// <summary>
		/// Differs from Thumbnail: 1006 against 1002.
		/// </summary>
		thumbnail = 1006,
		Extralarge = 1003,
		Lite = 1004,
		ImageXSmall = 1005,
		Image250 = 1007,
	}
}
