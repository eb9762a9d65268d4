/*
 * Crumb typed as a plain page, serialized in the base "type^id" form.
 */
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.BreadCrumb
{
    public class PageItem : Item
    {
        public PageItem()
            : base()
        {
            ItemType = ContentType.Page;
        }
    }
}
