using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class ExhibitionService
	{
		public ExhibitionVendor GetExhibitionVendorById(int exhibitionVendorId)
		{
			return Db.Single<ExhibitionVendor>("SELECT * FROM ExhibitionVendor WHERE Id = @id", "@id", exhibitionVendorId);
		}
	}
}
