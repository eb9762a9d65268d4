using MelraDex.Web.Handlers;

namespace ObmeMex.Handlers
{
    /// <summary>
    /// Summary description for RobotsTxt
    /// </summary>
    public class RobotsTxt : RobotsTxtHandler
    {
        /// <summary>
        /// Empty constructor; all behaviour is inherited from RobotsTxtHandler.
        /// </summary>
        public RobotsTxt()
        {

        }
    }
}
