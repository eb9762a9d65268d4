/*
 * The kind of a media entry, as MultimediaEntry.MultimediaType holds it.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum MultimediaType
	{
		Image = 1,
		Video = 2
	}
}
