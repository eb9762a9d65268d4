using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A contact record with its websites.</summary>
	public class ContactInformation
	{
		public ContactInformation()
		{
			Websites = new WebsiteInformationCollection();
		}

		public Contact Contact { get; set; }
		public WebsiteInformationCollection Websites { get; set; }
	}
}
