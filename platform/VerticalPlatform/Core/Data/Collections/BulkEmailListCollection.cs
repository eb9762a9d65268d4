/*
 * Typed list of BulkEmailList entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class BulkEmailListCollection : VerticalPlatform.Core.Collections.Collection<BulkEmailList>
	{
	}
}
