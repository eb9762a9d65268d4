using System;

namespace VerticalPlatform.Core.Web.UI.Articles
{
	/// <summary>Reads the author parts a module shows from its setting.</summary>
	public static class AuthorDisplaySettings
	{
		/// <summary>The items of a comma-separated setting ("AuthorImage,AuthorPosition" or their numbers), in its order.</summary>
		public static AuthorDataItemCollection GetAuthorDisplaySetting(string setting)
		{
			var items = new AuthorDataItemCollection();
			foreach (string item in (setting ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				items.Add((AuthorDataItem)Enum.Parse(typeof(AuthorDataItem), item.Trim()));
			}

			return items;
		}
	}
}
