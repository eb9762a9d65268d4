/*
 * A typed collection of Url entities on the generic Collection base.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class UrlCollection : VerticalPlatform.Core.Collections.Collection<Url>
	{
	}
}
