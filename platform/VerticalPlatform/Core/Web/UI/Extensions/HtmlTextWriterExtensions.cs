using System.Web.UI;

namespace VerticalPlatform.Core.Web.UI.Extensions
{
	public static class HtmlTextWriterExtensions
	{
		/// <summary>Adds the schema.org itemprop attribute to the next tag.</summary>
		public static void AddSchemaDotOrgItemProp(this HtmlTextWriter writer, string itemProp)
		{
			writer.AddAttribute("itemprop", itemProp);
		}
	}
}
