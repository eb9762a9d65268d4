/*
 * Typed list of PublicUserField entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class PublicUserFieldCollection : VerticalPlatform.Core.Collections.Collection<PublicUserField>
	{
	}
}
