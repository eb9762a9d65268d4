using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class ArchivedProductService
	{
		/// <summary>The archived record of the product; null when it has none.</summary>
		public ArchivedProduct GetArchivedProductByProductId(int productId)
		{
			return Db.Single<ArchivedProduct>("SELECT * FROM ArchivedProduct WHERE ProductId = @id ORDER BY Id DESC LIMIT 1", "@id", productId);
		}
	}
}
