namespace MelraDex.Web.Api
{
	using System.Collections.Specialized;
	using System.Text.RegularExpressions;
	using System.Web;

	/// <summary>
	/// Base class for APIs that enforces CORS, caching, querystring security, etc.
	/// </summary>
	public abstract class ApiBase : IApi
	{
		#region Private Members

		private HttpResponse _response;
		private HttpRequest _request;
		private NameValueCollection _params;
		private string _referrerUrl;

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets API HTTP response.
		/// </summary>
		protected HttpResponse Response
		{
			get { return _response; }
		}

		/// <summary>
		/// Gets API HTTP request.
		/// </summary>
		protected HttpRequest Request
		{
			get { return _request; }
		}

		/// <summary>
		/// Gets parameters collection.
		/// </summary>
		protected NameValueCollection Parameters
		{
			get { return _params; }
		}

		/// <summary>
		/// Gets referrer URL.
		/// </summary>
		protected string ReferrerUrl
		{
			get { return _referrerUrl; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Handles request overrides default one.
		/// </summary>
		/// <param name="context">Http context.</param>
		/// <param name="operation">Requested operation.</param>
		/// <param name="parameters">Parameters.</param>
		public void HandleRequest(HttpContext context, string operation, NameValueCollection parameters)
		{
			_request = context.Request;
			_response = context.Response;
			_params = parameters;

			// clear referrer URL
			_referrerUrl = string.Empty;

			// check and store referrer URL
			if (_request.UrlReferrer != null)
			{
				_referrerUrl = _request.UrlReferrer.Scheme + "://" + _request.UrlReferrer.Authority;
			}

			// clear cache
			_response.Cache.SetCacheability(HttpCacheability.NoCache);

			// setup CORS
			Regex domainsRegex = new Regex(Configuration.AllowedApiDomainsRegex);

			// The CORS header is added only when a pattern is configured, a referrer is present
			// and it matches; otherwise the response still goes out, just without the header.
			if (!string.IsNullOrEmpty(Configuration.AllowedApiDomainsRegex) && !string.IsNullOrEmpty(_referrerUrl) && domainsRegex.Match(_referrerUrl).Success)
			{
				_response.AddHeader("Access-Control-Allow-Origin", _referrerUrl);
			}

			// dispatch operation
			this.Dispatch(operation);
		}

		#endregion

		#region IApi Members

		public abstract void Dispatch(string operation);

		#endregion
	}
}
