/*
 * Category crumb whose cookie form adds two fields to the base "type^id": the parent id, or 0 when
 * there is none, and the URL-encoded query string.
 */
using System.Globalization;
using System.Web;
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.BreadCrumb
{
    public class CategoryItem : Item
    {
        public CategoryItem()
            : base()
        {
            ItemType = ContentType.Category;
        }

        public int? ParentCategoryId { get; set; }

        public override string GetItem()
        {
            return ((int)ItemType).ToString(CultureInfo.InvariantCulture) + '^' + ItemId.ToString(CultureInfo.InvariantCulture) + '^' + (ParentCategoryId ?? 0) + '^' + HttpContext.Current.Server.UrlEncode(this.QueryString ?? string.Empty);
        }
    }
}
