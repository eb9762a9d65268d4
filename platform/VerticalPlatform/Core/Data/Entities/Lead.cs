namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user's request for information about a content item from a vendor (LeadTypeId: the lead action),
	/// or a submission of a lead form (LeadFormId).</summary>
	public class Lead
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public int UserId { get; set; }
		public ContentType ContentType { get; set; }
		public int ContentId { get; set; }
		public int LeadFormId { get; set; }
		public int VendorId { get; set; }
		public int LeadTypeId { get; set; }
		public string IP { get; set; }
		public long IPNumeric { get; set; }
		public LeadStatus LeadStatus { get; set; }
		public bool Archived { get; set; }
		public bool Enabled { get; set; }
		/// <summary>Where the lead came from; null when not recorded.</summary>
		public LeadOriginType? Origin { get; set; }

		/// <summary>The lead action (LeadTypeId).</summary>
		public int ActionId
		{
			get { return LeadTypeId; }
			set { LeadTypeId = value; }
		}
	}
}
