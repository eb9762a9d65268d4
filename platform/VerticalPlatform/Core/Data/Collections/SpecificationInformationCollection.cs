/*
 * A typed collection of SpecificationInformation composites, built on the platform's generic
 * Collection base.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class SpecificationInformationCollection : VerticalPlatform.Core.Collections.Collection<SpecificationInformation>
	{
	}
}
