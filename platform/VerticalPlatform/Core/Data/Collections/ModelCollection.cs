/*
 * Typed list of Model entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ModelCollection : VerticalPlatform.Core.Collections.Collection<Model>
	{
	}
}
