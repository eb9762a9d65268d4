using System;
using System.Text;
using System.Text.RegularExpressions;

using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Extensibility;
using MelraDex.Web;

namespace ObmeMex
{
	/// <summary>
	/// Inserts the site's OAS advertisement javascript code.
	/// Replaces predefined string tags with the current advertisement positions and query.
	/// </summary>
	internal class OasAdvertisementCodeBuilder
	{
		public const string NoResults = "NORESULTS";

		private const string PositionCode = "<OAS_LISTPOS>";
		private const string QueryCode = "<OAS_QUERY>";

		internal string GetAdvertisementCode()
		{
			// No code is produced when the page sets no advertisement positions.
			string positionCode = SiteContext.Current.AdvertisementPositions;

			StringBuilder code = new StringBuilder();

			if (!string.IsNullOrEmpty(positionCode))
			{
				SiteParameter advertisementSiteParameter = ServiceFactory.CreateService<SiteService>().GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.OasAdvertisementCode);

				string advertisementCode = string.Empty;

				if (advertisementSiteParameter != null)
					advertisementCode = advertisementSiteParameter.ParameterValue;

				if (!string.IsNullOrEmpty(advertisementCode))
				{
					code.Append(advertisementCode);

					// Example: oas_params: { listpos: '<OAS_LISTPOS>' }, { oas_query: '<OAS_QUERY>' }, { noresults: 'false' }

					code.Replace(PositionCode, positionCode);

					string query = SiteContext.Current.AdvertisementQuery;

					// When there is no query, the query tag remains in the output as it is.
					if (!string.IsNullOrEmpty(query))
					{
						code.Replace(QueryCode, query);
					}
				}
			}

			return code.ToString();
		}

		/// <summary>
		/// Replaces undesirable characters for an Advertisement variable
		/// </summary>
		public static string FormatAdvertisementVariable(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				return Regex.Replace(text, "[^a-zA-Z0-9\\s]+", "-");
			}
			else
				return string.Empty;
		}
	}
}
