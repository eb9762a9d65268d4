using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An e-mail address of a contact.</summary>
	public class EmailInformation
	{
		public Email Email { get; set; }
	}
}
