using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>
	/// Reads the display settings of article lists: comma-separated entries, each an ArticleListDisplaySetting
	/// number or a custom property key ("cp" and the custom property ids to try, in order, joined by "|": "cp4|7").
	/// A sort or group setting is a criterion number or custom property key, optionally followed by "-asc" or "-desc".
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
		public static List<int> GetCustomPropertyIdList(string customPropertyKey)
		{
			return customPropertyKey.Substring(customPropertyKey.StartsWith("cp", StringComparison.Ordinal) ? 2 : 0)
				.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
		}

		/// <summary>The sort criterion of a sort setting ("2-desc": "2"); defaultValue (by date published when null) when the setting is empty.</summary>
		public static string GetSortByParameter(string setting, string defaultValue)
		{
			return string.IsNullOrEmpty(setting) ? defaultValue ?? ((int)ArticleSortingCriteria.ByDatePublished).ToString() : StripOrder(setting);
		}

		/// <summary>The order a sort setting names; defaultValue when it names none.</summary>
		public static SortOrder GetSortOrder(string setting, SortOrder defaultValue)
		{
			if (setting != null && setting.EndsWith("-desc", StringComparison.OrdinalIgnoreCase))
			{
				return SortOrder.Descending;
			}

			return setting != null && setting.EndsWith("-asc", StringComparison.OrdinalIgnoreCase) ? SortOrder.Ascending : defaultValue;
		}

		/// <summary>The sort setting of a criterion in an order ("2", Descending: "2-desc").</summary>
		public static string GetSortingParameterWithSortOrder(string sortBy, SortOrder sortOrder)
		{
			return sortBy + (sortOrder == SortOrder.Descending ? "-desc" : "-asc");
		}

		/// <summary>The custom property key a group setting groups by; "-1" for no grouping.</summary>
		public static string GetGroupByParameter(string setting)
		{
			return string.IsNullOrEmpty(setting) ? "-1" : StripOrder(setting);
		}

		public static SortOrder GetGroupByFieldSortOrder(string setting, SortOrder defaultValue)
		{
			return GetSortOrder(setting, defaultValue);
		}

		/// <summary>The sort links of a list: "criterion=label" entries separated by commas, the label under the criterion.</summary>
		public static NameValueCollection GetArticleListSortingSettings(string settings)
		{
			return GetSettingValues(settings, null);
		}

		/// <summary>"key=value" entries separated by commas (a key alone takes defaultValue), in their order.</summary>
		public static NameValueCollection GetSettingValues(string settings, string defaultValue)
		{
			var collection = new NameValueCollection();
			foreach (string entry in (settings ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] pair = entry.Split(new[] { '=' }, 2);
				collection.Add(pair[0].Trim(), pair.Length > 1 ? pair[1].Trim() : defaultValue);
			}

			return collection;
		}

		/// <summary>The custom property key and the values ("a[spd]b") of a default custom filter setting "cp4|7=a[spd]b".</summary>
		public static string[] GetDefaultFilterByCustomProperty(string setting)
		{
			string[] pair = setting.Split(new[] { '=' }, 2);
			return new[] { pair[0].Trim(), pair.Length > 1 ? pair[1] : string.Empty };
		}

		/// <summary>Whether the list filters by custom properties (its setting ArticleListCustomFilterParameters is set).</summary>
		public static bool CheckCustomPropertyAssignments(ModuleInstanceSettingsCollection settings)
		{
			return settings != null && settings.Contains("ArticleListCustomFilterParameters") && !string.IsNullOrEmpty(settings["ArticleListCustomFilterParameters"].Value);
		}

		/// <summary>The ids of the listed articles ("1,2").</summary>
		public static string GetArticleIdString(ListArticleInformationCollection articles)
		{
			return string.Join(",", articles.Select(a => a.Article.Id));
		}

		/// <summary>The numbers of a comma-separated text; other entries are skipped.</summary>
		public static List<int> ToIntList(string values)
		{
			var list = new List<int>();
			foreach (string value in (values ?? string.Empty).Split(','))
			{
				int number;
				if (int.TryParse(value.Trim(), out number))
				{
					list.Add(number);
				}
			}

			return list;
		}

		private static string StripOrder(string setting)
		{
			int dash = setting.LastIndexOf('-');
			return dash > 0 ? setting.Substring(0, dash) : setting;
		}
	}
}
