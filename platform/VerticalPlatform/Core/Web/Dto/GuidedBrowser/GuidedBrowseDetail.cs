/*
 * Gathers a guided browse with its category, its fixed form and one detail for each search group.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.Dto.GuidedBrowser
{
	/// <summary>What a guided browse title template (context) reads.</summary>
	public class GuidedBrowseDetail
	{
		public GuidedBrowse GuidedBrowse { get; set; }
		public Category Category { get; set; }
		/// <summary>
		/// This list is get-only and starts empty, so callers fill it by adding items.
		/// </summary>
		public List<GuidedBrowseSearchGroupDetail> GroupDetails { get; } = new List<GuidedBrowseSearchGroupDetail>();
		public FixedGuidedBrowse FixedGuidedBrowse { get; set; }
	}
}
