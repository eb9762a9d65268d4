/*
 * A typed collection of Tag entities on the generic Collection base.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class TagCollection : VerticalPlatform.Core.Collections.Collection<Tag>
	{
	}
}
