using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>An address of a contact.</summary>
	public class AddressInformation
	{
		public Address Address { get; set; }
	}
}
