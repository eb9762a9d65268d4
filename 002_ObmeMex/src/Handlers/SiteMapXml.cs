using MelraDex.Web.Handlers;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for SiteMapXml
    /// </summary>
    public class SiteMapXml : SiteMapXmlHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from SiteMapXmlHandler.
        /// </summary>
        public SiteMapXml()
        {

        }
    }
}
