using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Services
{
	public class PageService
	{
		public Page GetSitePage(int pageId)
		{
			return GetPage(pageId);
		}

		public Page GetPage(int pageId)
		{
			return Db.Single<Page>("SELECT * FROM Page WHERE Id = @id", "@id", pageId);
		}

		/// <summary>The id of the site's page of the given name; 0 when there is none.</summary>
		public int GetPageIdForSiteByName(int siteId, string pageName)
		{
			return System.Convert.ToInt32(Db.Scalar("SELECT Id FROM Page WHERE SiteId = @siteId AND Name = @name", "@siteId", siteId, "@name", pageName));
		}

		/// <summary>The site's page whose friendly URL is the given path (case-insensitive); null when none.</summary>
		public Page GetPageByUrl(int siteId, string url)
		{
			return Db.Single<Page>("SELECT * FROM Page WHERE SiteId = @siteId AND lower(Url) = lower(@url)", "@siteId", siteId, "@url", url);
		}

		/// <summary>The site's enabled pages, in their sort order.</summary>
		public System.Collections.Generic.List<Page> GetPagesBySiteId(int siteId)
		{
			return Db.Query<Page>("SELECT * FROM Page WHERE SiteId = @siteId AND Enabled = 1 ORDER BY SortOrder, Id", "@siteId", siteId);
		}

		/// <summary>Whether the page is a jump page for categories of the type: its JumpPage parameter lists the type's number ("1,2").</summary>
		public bool IsJumpPage(Page page, CategoryType categoryType)
		{
			PageParameter parameter = GetPageParameter(page.Id, ParameterType.JumpPage);
			return parameter != null && ("," + parameter.ParameterValue + ",").Contains("," + (int)categoryType + ",");
		}

		public PageParameter GetPageParameter(int pageId, ParameterType parameterType)
		{
			return Db.Single<PageParameter>("SELECT * FROM PageParameter WHERE PageId = @pageId AND ParameterType = @type", "@pageId", pageId, "@type", parameterType);
		}
	}
}
