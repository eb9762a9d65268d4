using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for SiteSpecificHeaderScript
    /// </summary>
    public class SiteSpecificHeaderScript : SiteSpecificHeaderScriptHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from SiteSpecificHeaderScriptHandler.
        /// </summary>
        public SiteSpecificHeaderScript()
        {
        }
    }
}
