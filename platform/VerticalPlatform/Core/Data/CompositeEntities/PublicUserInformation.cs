using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A user with the login, profile and field values saved together.</summary>
	public class PublicUserInformation
	{
		public PublicUser User { get; set; }
		public PublicUserLogin Login { get; set; }
		public PublicUserProfile Profile { get; set; }
		public PublicUserNickname Nickname { get; set; }
		public PublicUserFieldInformationCollection Fields { get; } = new PublicUserFieldInformationCollection();
	}
}
