using System.Text.RegularExpressions;
using VerticalPlatform.Core.Web.UI.Articles;

namespace VerticalPlatform.Core.Helpers
{
	/// <summary>Display texts of enum members.</summary>
	public static class EnumHelper
	{
		/// <summary>A forum thread sorting property's name in words ("LatestDate": "Latest Date").</summary>
		public static string GetForumThreadSortingPropertyText(VerticalPlatform.Core.Data.Entities.ForumThreadSortingProperty property)
		{
			return Regex.Replace(property.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
		}

		/// <summary>A content type's name in words ("ProductDirectory": "Product Directory").</summary>
		public static string GetContentTypeName(VerticalPlatform.Core.Data.Entities.ContentType contentType)
		{
			return Regex.Replace(contentType.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
		}

		/// <summary>The item's heading: its name in words without the "Author" prefix ("AuthorAboutAuthor": "About Author").</summary>
		public static string AuthorDisplaySettings(AuthorDataItem item)
		{
			return Regex.Replace(Regex.Replace(item.ToString(), "^Author", string.Empty), "(?<=[a-z])(?=[A-Z])", " ");
		}
	}
}
