using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A user's sign-in: the e-mail, the password hash, the reset key and the failed-attempt count that locks it.</summary>
	public class PublicUserLogin
	{
		public int Id { get; set; }
		public int PublicUserId { get; set; }
		public int SiteId { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public bool Enabled { get; set; }
		public string PasswordResetKey { get; set; }
		public DateTime? PasswordResetTimestamp { get; set; }
		public bool IsLocked { get; set; }
		public int FailedAttemptCount { get; set; }
		public DateTime? LastLoginAttempt { get; set; }
	}
}
