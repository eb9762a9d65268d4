using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for CommonJavaScript
    /// </summary>
    public class CommonJavaScript : CommonScriptCombinerHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from CommonScriptCombinerHandler.
        /// </summary>
        public CommonJavaScript()
        {           
        }
    }
}
