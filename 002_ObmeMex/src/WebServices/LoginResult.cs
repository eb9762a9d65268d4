/*
 * Carries an authentication cookie value, whether it persists, and its expiration period.
 */
using System.Web.Script.Services;
using System.Web.Services;

namespace ObmeMex.WebServices
{
    public class LoginResult
    {
        public string CookieValue { get; set; }
        public bool Persistance { get; set; }
        public int CookieExpirationPeriod { get; set; }
    }

}
