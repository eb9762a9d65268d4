/*
 * Typed list of BulkEmailTypeField entities with no members of its own.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class BulkEmailTypeFieldCollection : VerticalPlatform.Core.Collections.Collection<BulkEmailTypeField>
	{
	}
}
