/*
 * A typed collection of SubHome entities on the generic Collection base.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SubHomeCollection : VerticalPlatform.Core.Collections.Collection<SubHome>
	{
	}
}
