using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A specification type that a content item (ContentId) carries.</summary>
	public class ContentSpecificationTypeInformation
	{
		public int ContentId { get; set; }
		public SpecificationType SpecificationType { get; set; }
	}
}
