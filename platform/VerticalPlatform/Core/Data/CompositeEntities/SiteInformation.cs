/*
 * Wraps a single Site entity as a composite with no other data.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	public class SiteInformation
	{
		public Site Site { get; set; }
	}
}
