using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections.ParameterCollections
{
	public class SiteParameterCollection : VerticalPlatform.Core.Collections.Collection<SiteParameter>
	{
	}
}
