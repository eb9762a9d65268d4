using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for ControlJavaScript
    /// </summary>
    public class ControlJavaScript : ControlScriptCombinerHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from ControlScriptCombinerHandler.
        /// </summary>
        public ControlJavaScript()
        {
        }
    }
}
