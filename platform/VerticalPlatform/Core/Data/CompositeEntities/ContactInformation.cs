using VerticalPlatform.Core.Data.Collections;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A contact record with its websites.</summary>
	public class ContactInformation
	{
		public ContactInformation()
		{
			Websites = new WebsiteInformationCollection();
		}

		public WebsiteInformationCollection Websites { get; set; }
	}
}
