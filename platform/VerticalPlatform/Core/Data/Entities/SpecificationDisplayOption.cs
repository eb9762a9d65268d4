using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Where a specification is shown (bits of Specification.DisplayOptions).</summary>
	[Flags]
	public enum SpecificationDisplayOption
	{
		ProductDetail = 1,
		Trade = 2
	}
}
