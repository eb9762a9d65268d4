/*
 * A typed collection of WebsiteInformation composites on the generic Collection base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class WebsiteInformationCollection : VerticalPlatform.Core.Collections.Collection<WebsiteInformation>
	{
	}
}
