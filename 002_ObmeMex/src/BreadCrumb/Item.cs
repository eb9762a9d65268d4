/*
 * Base breadcrumb entry that takes its SiteId from the current site when created. GetItem gives
 * its cookie text as "type^id" and leaves out SiteId and the display fields.
 */
using System.Globalization;
using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web;

namespace ObmeMex.BreadCrumb
{
    public class Item
    {
        public ContentType ItemType { get; set; }
        public int SiteId { get; set; }
        public int ItemId { get; set; }
        public string DisplayText { get; set; }
        public string NavigationUrl { get; set; }
        public string QueryString { get; set; }

        public Item()
        {
            SiteId = SiteContext.Current.Site.Id;
        }
        
        /// <summary>
        /// For example, a type value of 3 with ItemId 7 gives "3^7".
        /// </summary>
        public virtual string GetItem()
        {
            return ((int)ItemType).ToString(CultureInfo.InvariantCulture) + '^' + ItemId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
