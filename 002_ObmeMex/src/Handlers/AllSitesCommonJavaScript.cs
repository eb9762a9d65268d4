using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for AllSitesCommonJavaScript
    /// </summary>
    public class AllSitesCommonJavaScript : AllSitesCommonScriptLoaderHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from AllSitesCommonScriptLoaderHandler.
        /// </summary>
        public AllSitesCommonJavaScript()
        {
        }
    }
}
