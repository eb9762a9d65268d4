/*
 * Reads exhibitions, their categories, the vendors listed in each category and those vendors'
 * specials through Db, one SQL statement per call except the paged list, which adds a count query.
 * Nothing is written and no state is kept; lists are ordered by Id unless stated, so repeated
 * calls return rows in the same order.
 */
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class ExhibitionService
	{
		public Exhibition GetExhibition(int exhibitionId)
		{
			return Db.Single<Exhibition>("SELECT * FROM Exhibition WHERE Id = @id", "@id", exhibitionId);
		}

		/// <summary>The site's exhibitions in rows startRow..endRow (1-based, newest first), with the total count.</summary>
		public ExhibitionCollection GetExhibitionBySiteIdPageList(int siteId, int startRow, int endRow)
		{
			// Rows become LIMIT/OFFSET, e.g. rows 11..20 give LIMIT 10 OFFSET 10; Id breaks ties
			// between equal start dates so pages neither overlap nor skip rows.
			var exhibitions = Db.QueryInto<ExhibitionCollection, Exhibition>("SELECT * FROM Exhibition WHERE SiteId = @siteId ORDER BY StartDate DESC, Id LIMIT @count OFFSET @skip",
				"@siteId", siteId, "@count", endRow - startRow + 1, "@skip", startRow - 1);
			// The count ignores paging, so TotalCount is the site's full number of exhibitions.
			exhibitions.TotalCount = System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*) FROM Exhibition WHERE SiteId = @siteId", "@siteId", siteId));
			return exhibitions;
		}

		public ExhibitionCategory GetExhibitionCategory(int exhibitionCategoryId)
		{
			return Db.Single<ExhibitionCategory>("SELECT * FROM ExhibitionCategory WHERE Id = @id", "@id", exhibitionCategoryId);
		}

		public ExhibitionCategoryCollection GetExhibitionCategoryByExhibitionIdList(int exhibitionId)
		{
			return Db.QueryInto<ExhibitionCategoryCollection, ExhibitionCategory>("SELECT * FROM ExhibitionCategory WHERE ExhibitionId = @id ORDER BY Id", "@id", exhibitionId);
		}

		public ExhibitionVendor GetExhibitionVendorById(int exhibitionVendorId)
		{
			// The LEFT JOIN adds the ExhibitionId of the vendor's category, null when that
			// category row is missing; the vendor is still returned.
			return Db.Single<ExhibitionVendor>("SELECT v.*, c.ExhibitionId FROM ExhibitionVendor v LEFT JOIN ExhibitionCategory c ON c.Id = v.ExhibitionCategoryId WHERE v.Id = @id", "@id", exhibitionVendorId);
		}

		public ExhibitionVendorCollection GetExhibitionVendorsByExhibitionCategoryIdList(int exhibitionCategoryId)
		{
			return Db.QueryInto<ExhibitionVendorCollection, ExhibitionVendor>("SELECT * FROM ExhibitionVendor WHERE ExhibitionCategoryId = @id ORDER BY Id", "@id", exhibitionCategoryId);
		}

		/// <summary>The exhibition vendor whose article this is; null when none.</summary>
		public ExhibitionVendor GetExhibitionVendorByArticle(int articleId)
		{
			// When several vendors share the article, the one with the lowest Id is returned.
			return Db.Single<ExhibitionVendor>("SELECT * FROM ExhibitionVendor WHERE ArticleId = @id ORDER BY Id LIMIT 1", "@id", articleId);
		}

		public ExhibitionVendorSpecial GetExhibitionVendorSpecialById(int exhibitionVendorSpecialId)
		{
			return Db.Single<ExhibitionVendorSpecial>("SELECT * FROM ExhibitionVendorSpecial WHERE Id = @id", "@id", exhibitionVendorSpecialId);
		}

		public ExhibitionVendorSpecialCollection GetExhibitionVendorSpecialsByExhibitionVendorId(int exhibitionVendorId)
		{
			return Db.QueryInto<ExhibitionVendorSpecialCollection, ExhibitionVendorSpecial>("SELECT * FROM ExhibitionVendorSpecial WHERE ExhibitionVendorId = @id ORDER BY Id", "@id", exhibitionVendorId);
		}
	}
}
