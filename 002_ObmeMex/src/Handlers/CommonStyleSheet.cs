using MelraDex.Web.ScriptOptimizer;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for CommonStyleSheet
    /// </summary>
    public class CommonStyleSheet : StyleSheetCombinerHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from StyleSheetCombinerHandler.
        /// </summary>
        public CommonStyleSheet()
        {
        }
    }
}
