/*
 * Typed list of ContentParameter entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ContentParameterCollection : VerticalPlatform.Core.Collections.Collection<ContentParameter>
	{
	}
}
