/*
 * Carries a product's identifiers, manufacturer, and link and button details as plain settable
 * properties, with no logic of its own.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace ObmeMex.WebServices
{
    public class ProductInfo
    {
        public int ProductId { set; get; }
        public String ProductName { set; get; }
        public int ManufacturerId { set; get; }
        public String ManufacturerName { set; get; }
        public String ProductUrl { set; get; }
        public String ImageUrl { set; get; }
        public String GetQuoteUrl { set; get; }
        public String ClickThroughUrl { set; get; }
        public String ClickThroughType { set; get; }
        /// <summary>
        /// NewWindow and ClickThroughType are plain strings, so nothing here checks their text.
        /// </summary>
        public String NewWindow { set; get; }
        public String GetQuoteButtonText { set; get; }
        public String LeadTurnOffText { set; get; }
        public int DefaultActionId { get; set; }
    }
}
