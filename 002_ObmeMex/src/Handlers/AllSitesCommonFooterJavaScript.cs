/*
 * Exposes the inherited footer script loader handler in this namespace; the empty constructor adds
 * no behavior.
 */
using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for AllSitesCommonFooterJavaScript
    /// </summary>
    public class AllSitesCommonFooterJavaScript : AllSitesCommonFooterScriptLoaderHandler
    {
        public AllSitesCommonFooterJavaScript()
        {
        }
    }
}
