/*
 * Besides the specification and its type, also carries a CategorySpecificationType record; each
 * reference stays null until a caller sets it.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A specification with its type.</summary>
	public class SpecificationInformation
	{
		public Specification Specification { get; set; }
		public SpecificationType SpecificationType { get; set; }
		public CategorySpecificationType CategorySpecificationType { get; set; }
	}
}
