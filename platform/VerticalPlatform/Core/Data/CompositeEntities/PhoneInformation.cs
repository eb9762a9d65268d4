using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A phone number of a contact.</summary>
	public class PhoneInformation
	{
		public Phone Phone { get; set; }
	}
}
