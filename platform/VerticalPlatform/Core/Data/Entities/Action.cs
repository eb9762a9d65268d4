namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A lead action (e.g. a referral to the supplier).</summary>
	public class Action
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Name { get; set; }
		public ActionType ActionType { get; set; }
		public string Title { get; set; }
		public string AlternateLinkText { get; set; }
		/// <summary>The page a submitted lead of this action goes to; null for the thank-you page.</summary>
		public int? LandingPageId { get; set; }
	}
}
