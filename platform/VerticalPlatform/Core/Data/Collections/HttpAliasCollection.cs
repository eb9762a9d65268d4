/*
 * Typed list of HttpAlias entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class HttpAliasCollection : VerticalPlatform.Core.Collections.Collection<HttpAlias>
	{
	}
}
