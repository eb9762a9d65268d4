using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class FormService
	{
		/// <summary>The form of the content item (a review type's form has ContentType Review); null when it has none.</summary>
		public Form RetrieveForm(ContentType contentType, int contentId)
		{
			return Db.Single<Form>("SELECT * FROM Form WHERE ContentType = @type AND ContentId = @id ORDER BY Id LIMIT 1", "@type", contentType, "@id", contentId);
		}
	}
}
