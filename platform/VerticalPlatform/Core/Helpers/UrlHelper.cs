using System.Linq;
using System.Collections.Generic;
using System.Text;
using System;

namespace VerticalPlatform.Core.Helpers
{
	public static class UrlHelper
	{
		/// <summary>The guided browse page's URL with gbid, catid, gbmis, gbcgi, gbspi and soids (empty ones left out).</summary>
		public static string GetGuidedBrowseUrl(string browseCategoryPage, string guidedBrowseId, string categoryId, string mainIndexSelection, string groupIndex, string segmentIndex, string searchOptionIds)
		{
			var url = new StringBuilder(browseCategoryPage);
			string[] pairs = { "gbid", guidedBrowseId, "catid", categoryId, "gbmis", mainIndexSelection, "gbcgi", groupIndex, "gbspi", segmentIndex, "soids", searchOptionIds };
			for (int i = 0; i < pairs.Length; i += 2)
			{
				if (!string.IsNullOrEmpty(pairs[i + 1]))
				{
					url.Append(url.ToString().Contains("?") ? "&" : "?").Append(pairs[i]).Append('=').Append(System.Web.HttpUtility.UrlEncode(pairs[i + 1]));
				}
			}

			return url.ToString();
		}

		/// <summary>The parameterized fixed URL as a canonical URL part (empty when there is none).</summary>
		public static string FormatParameterizedFixedUrlProperties(string parameterizedFixedUrl)
		{
			return parameterizedFixedUrl ?? string.Empty;
		}

		/// <summary>The canonical URL of a guided-browse parameterized fixed URL ("/pfu/...").</summary>
		public static string GetGuidedBrowseCanonicalUrl(string parameterizedFixedUrl)
		{
			return parameterizedFixedUrl;
		}

		/// <summary>Whether the URL is absolute and points at another host than the current request's.</summary>
		public static bool IsExternalUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) && (System.Web.HttpContext.Current == null || !string.Equals(uri.Host, System.Web.HttpContext.Current.Request.Url.Host, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The selected option ids of a product-filter URL segment ("1,2").</summary>
		public static string GenerateSelectedOptionsString(List<int> searchOptionIds)
		{
			return string.Join(",", searchOptionIds);
		}

		/// <summary>The options' ids ("1,2").</summary>
		public static string GenerateSelectedOptionsString(VerticalPlatform.Core.Data.Collections.SearchOptionCollection searchOptions)
		{
			return GenerateSelectedOptionsString(searchOptions.Select(o => o.Id).ToList());
		}

		/// <summary>The options' names as a URL segment ("red-rabbit").</summary>
		public static string GenerateSelectedOptionNamesString(List<int> searchOptionIds)
		{
			var service = new VerticalPlatform.Core.Services.SearchCategoryService();
			return string.Join("-", searchOptionIds.Select(id => service.GetSearchOption(id)).Where(o => o != null).Select(o => RemoveSpecialCharacters(o.Name)));
		}

		/// <summary>The options' names as a URL segment ("red-rabbit").</summary>
		public static string GenerateSelectedOptionNamesString(VerticalPlatform.Core.Data.Collections.SearchOptionCollection searchOptions)
		{
			return GenerateSelectedOptionNamesString(searchOptions.Select(o => o.Id).ToList());
		}

		/// <summary>The text as a URL segment: runs of other characters than letters and digits become "-", lower case.</summary>
		public static string RemoveSpecialCharacters(string text)
		{
			return StringHelper.FormatParameterizedUrlNames(text ?? string.Empty);
		}

		/// <summary>GetFixedGuidedBrowseUrl for the fixed guided browse that the fixed URL names.</summary>
		public static string GetFixedGuidedBrowseUrl(VerticalPlatform.Core.Data.Entities.FixedUrl fixedUrl, string mainIndexSelection, string groupIndex, string segmentIndex, string searchOptionIds)
		{
			return GetFixedGuidedBrowseUrl(fixedUrl.ContentId, mainIndexSelection, groupIndex, segmentIndex, searchOptionIds);
		}

		/// <summary>The URL of the site's FixedGuidedBrowse page with fgbid, gbmis, gbcgi, gbspi and soids (empty ones left out).</summary>
		public static string GetFixedGuidedBrowseUrl(int fixedGuidedBrowseId, string mainIndexSelection, string groupIndex, string segmentIndex, string searchOptionIds)
		{
			string page = VerticalPlatform.Core.Web.UrlProvider.GenerateNavigateUrl("FixedGuidedBrowse", null, MelraDex.Web.SiteContext.Current.Site.Id);
			var url = new StringBuilder(page);
			string[] pairs = { "fgbid", fixedGuidedBrowseId.ToString(System.Globalization.CultureInfo.InvariantCulture), "gbmis", mainIndexSelection, "gbcgi", groupIndex, "gbspi", segmentIndex, "soids", searchOptionIds };
			for (int i = 0; i < pairs.Length; i += 2)
			{
				if (!string.IsNullOrEmpty(pairs[i + 1]))
				{
					url.Append(url.ToString().Contains("?") ? "&" : "?").Append(pairs[i]).Append('=').Append(System.Web.HttpUtility.UrlEncode(pairs[i + 1]));
				}
			}

			return url.ToString();
		}
	}
}
