namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A tag; ContentTag rows link it to content.</summary>
	public class Tag
	{
		public int Id { get; set; }
		public string TagName { get; set; }
		public bool Enabled { get; set; }
		/// <summary>The user who added the tag (IsPublicUser: a site user, not an editor).</summary>
		public int UserId { get; set; }
		public bool IsPublicUser { get; set; }
		/// <summary>The ContentTag link the tag was read through, where it was.</summary>
		public int ContentTagId { get; set; }
	}
}
