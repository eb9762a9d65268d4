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
	}
}
