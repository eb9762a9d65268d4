/*
 * Contract for handlers that serve a named operation of an HTTP request.
 */
using System.Collections.Specialized;
using System.Web;

namespace MelraDex.Web.Api
{
    public interface IApi
    {
        void HandleRequest(HttpContext context, string operation, NameValueCollection parameters);
    }
}
