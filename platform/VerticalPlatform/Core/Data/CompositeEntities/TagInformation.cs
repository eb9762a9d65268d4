using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>Tags to link to one content item.</summary>
	public class TagInformation
	{
		public ContentTag Content { get; set; }
		public TagCollection Tags { get; } = new TagCollection();
	}
}
