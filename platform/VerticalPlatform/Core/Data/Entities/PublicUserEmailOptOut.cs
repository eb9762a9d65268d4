namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Why a user unsubscribed from the site's e-mails; UserFields: the subscription field ids ("1,2").</summary>
	public class PublicUserEmailOptOut
	{
		public int Id { get; set; }
		public int PublicUserId { get; set; }
		public string Feedback { get; set; }
		public string UserFields { get; set; }
		public bool Enabled { get; set; }
	}
}
