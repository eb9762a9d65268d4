/*
 * How a media entry's link opens (MultimediaEntry.LinkType): popup or regular.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum LinkType
	{
		Popup = 1,
		Regular = 2,
	}
}
