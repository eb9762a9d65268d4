using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A website with its URL.</summary>
	public class WebsiteInformation
	{
		public Website Website { get; set; }
		public Url Url { get; set; }
	}
}
