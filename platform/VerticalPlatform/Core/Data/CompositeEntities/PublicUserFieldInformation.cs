/*
 * Holds one public user field and a get-only option collection created empty with each instance,
 * so callers add options to it rather than replace it.
 */
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A user field with its chosen options.</summary>
	public class PublicUserFieldInformation
	{
		public PublicUserField UserField { get; set; }
		public PublicUserFieldOptionCollection UserFieldOptions { get; } = new PublicUserFieldOptionCollection();
	}
}
