namespace MelraDex.Web.Api
{
	using System;
	using System.Web;

	/// <summary>
	/// Implements customized API handler.
	/// </summary>
	public abstract class ApiHandler : IHttpHandler
	{
		#region IHttpHandler Members

		protected abstract Uri GenerateBaseUri();

		/// <summary>
		/// Gets a value indicating whether another request can use the <see cref="T:System.Web.IHttpHandler"></see> instance.
		/// </summary>
		/// <value></value>
		/// <returns>true if the <see cref="T:System.Web.IHttpHandler"></see> instance is reusable; otherwise, false.</returns>
		public bool IsReusable
		{
			// Reusable is sound here only because ProcessRequest keeps all per-request state in
			// locals and in the new API object the factory returns.
			get { return true; }
		}

		/// <summary>
		/// Processes the request.
		/// </summary>
		/// <param name="context">The context.</param>
		public void ProcessRequest(HttpContext context)
		{
			// Paths relative to the base URI must have exactly three segments, as in
			// "antibodysearch/v1/search"; the query string arrives as the operation parameters.
			string pattern = "{apiname}/{version}/{operation}";
			Uri baseUri = GenerateBaseUri();
			Uri requestUri = context.Request.Url;

			// create uri template
			UriTemplate template = new UriTemplate(pattern, false);

			// create uri template match
			UriTemplateMatch match = template.Match(baseUri, requestUri);

			if (match == null)
			{
				// Paths that do not fit the template answer 501, while an unknown API name or
				// version later throws NotImplementedException.
				throw new HttpException(501, "Not implemented.");
			}

			string apiName = match.BoundVariables["apiname"];
			string apiVersion = match.BoundVariables["version"];
			string apiOperation = match.BoundVariables["operation"];

			// handle request
			ApiFactory.CreateApi(apiName, apiVersion).HandleRequest(context, apiOperation, match.QueryParameters);
		}

		#endregion
	}
}
