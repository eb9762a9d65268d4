using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>
	/// Reads the display settings of article lists: comma-separated entries, each an ArticleListDisplaySetting
	/// number or a custom property key ("cp" and the custom property ids to try, in order, joined by "|": "cp4|7").
	/// </summary>
	public static class ArticleListSettingsHelper
	{
		/// <summary>Title, thumbnail, date and synopsis.</summary>
		public static string GetDefaultArticleListDisplaySettingValue()
		{
			return "1,2,3,5";
		}

		/// <summary>The entries in their order, each under its own text as key and value.</summary>
		public static NameValueCollection GetArticleListDisplaySettings(string settings)
		{
			var collection = new NameValueCollection();
			foreach (string entry in settings.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				collection.Add(entry.Trim(), entry.Trim());
			}

			return collection;
		}

		/// <summary>The custom property ids of a custom property key ("cp4|7": 4 and 7).</summary>
		public static IEnumerable<int> GetCustomPropertyIdList(string customPropertyKey)
		{
			return customPropertyKey.Substring(customPropertyKey.StartsWith("cp", StringComparison.Ordinal) ? 2 : 0)
				.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
		}
	}
}
