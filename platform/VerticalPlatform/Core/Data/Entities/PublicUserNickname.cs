namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The name a public user shows in the forum.</summary>
	public class PublicUserNickname
	{
		public int Id { get; set; }
		public int PublicUserId { get; set; }
		public string Nickname { get; set; }
		public bool Enabled { get; set; }
	}
}
