/*
 * A typed collection of SpecificationType entities on the generic Collection base.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SpecificationTypeCollection : VerticalPlatform.Core.Collections.Collection<SpecificationType>
	{
	}
}
