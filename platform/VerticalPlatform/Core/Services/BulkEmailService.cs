using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class BulkEmailService
	{
		/// <summary>The fields of the site's bulk e-mail types (newsletters, opt-ins...): the user fields whose options are the subscriptions.</summary>
		public BulkEmailTypeFieldCollection GetBulkEmailTypeFieldsForTheSite(int siteId)
		{
			return Db.QueryInto<BulkEmailTypeFieldCollection, BulkEmailTypeField>("SELECT f.* FROM BulkEmailTypeField f JOIN BulkEmailType t ON t.Id = f.BulkEmailTypeId WHERE t.SiteId = @site ORDER BY f.Id", "@site", siteId);
		}

		/// <summary>The site's mailing lists at their providers.</summary>
		public BulkEmailListCollection GetBulkEmailLists(int siteId)
		{
			return Db.QueryInto<BulkEmailListCollection, BulkEmailList>("SELECT * FROM BulkEmailList WHERE SiteId = @site ORDER BY Id", "@site", siteId);
		}

		/// <summary>The campaign types of the bulk e-mail types ("1,2"), by name.</summary>
		public CampaignTypeCollection GetCampaignTypesByBulkEmailTypeIds(string bulkEmailTypeIds)
		{
			return Db.QueryInto<CampaignTypeCollection, CampaignType>("SELECT * FROM CampaignType WHERE ',' || @ids || ',' LIKE '%,' || BulkEmailTypeId || ',%' ORDER BY Name", "@ids", bulkEmailTypeIds);
		}

		public CampaignType GetCampaignType(int campaignTypeId)
		{
			return Db.Single<CampaignType>("SELECT * FROM CampaignType WHERE Id = @id", "@id", campaignTypeId);
		}

		/// <summary>
		/// The sent campaigns of the bulk e-mail types ("1,2") on rows startRow..endRow (from 1) in the order asked (by name or sending
		/// date), with TotalCount of all that match: of that campaign type, sent from startDate to before endDate, with the name in
		/// theirs, each when given; userSpecific: only those sent to the user (CampaignRecipient).
		/// </summary>
		public CampaignCollection GetCampaignsByBulkEmailTypeAndSortingFilteringParameters(string bulkEmailTypeIds, CampaignArchiveListSortBy sortBy, CampaignArchiveListSortOrder sortOrder,
			bool userSpecific, int startRow, int endRow, int userId, int? campaignTypeId, System.DateTime? startDate, System.DateTime? endDate, string campaignName)
		{
			string where = " FROM Campaign c JOIN CampaignType t ON t.Id = c.CampaignTypeId WHERE c.CampaignDeployedDate IS NOT NULL AND ',' || @ids || ',' LIKE '%,' || t.BulkEmailTypeId || ',%'" +
				" AND (@type IS NULL OR c.CampaignTypeId = @type) AND (@start IS NULL OR c.CampaignDeployedDate >= @start) AND (@end IS NULL OR c.CampaignDeployedDate < @end)" +
				" AND (@name IS NULL OR @name = '' OR c.Name LIKE '%' || @name || '%')" +
				(userSpecific ? " AND c.Id IN (SELECT CampaignId FROM CampaignRecipient WHERE PublicUserId = @user)" : string.Empty);
			string order = (sortBy == CampaignArchiveListSortBy.Campaign ? "c.Name" : "c.CampaignDeployedDate") + (sortOrder == CampaignArchiveListSortOrder.Desc ? " DESC" : " ASC") + ", c.Id";
			object[] values =
			{
				"@ids", bulkEmailTypeIds, "@type", campaignTypeId, "@start", startDate.HasValue ? startDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null,
				"@end", endDate.HasValue ? endDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : null, "@name", campaignName, "@user", userId, "@skip", startRow - 1, "@take", endRow - startRow + 1,
			};
			CampaignCollection campaigns = Db.QueryInto<CampaignCollection, Campaign>("SELECT c.*" + where + " ORDER BY " + order + " LIMIT @take OFFSET @skip", values);
			campaigns.TotalCount = System.Convert.ToInt32(Db.Scalar("SELECT COUNT(*)" + where, values));
			return campaigns;
		}

		public Campaign GetCampaign(int campaignId)
		{
			return Db.Single<Campaign>("SELECT * FROM Campaign WHERE Id = @id", "@id", campaignId);
		}

		/// <summary>The body of the campaign's HTML template; empty when it has none.</summary>
		public string ProcessHtmlTemplate(int campaignId)
		{
			return TemplateBody("HtmlTemplateId", campaignId);
		}

		/// <summary>The body of the campaign's text template; empty when it has none.</summary>
		public string ProcessTextTemplate(int campaignId)
		{
			return TemplateBody("TextTemplateId", campaignId);
		}

		private static string TemplateBody(string column, int campaignId)
		{
			return (string)Db.Scalar("SELECT t.Body FROM Campaign c JOIN EmailTemplate t ON t.Id = c." + column + " WHERE c.Id = @id", "@id", campaignId) ?? string.Empty;
		}
	}
}
