/*
 * Crumb typed as a forum page, serialized in the base two-field form.
 */
using VerticalPlatform.Core.Data.Entities;

namespace ObmeMex.BreadCrumb
{
    public class ForumItem : Item
    {

        public ForumItem()
        {
            ItemType = ContentType.ForumPage;
        }
    }
}
