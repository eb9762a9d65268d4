namespace MelraDex.Web.Api
{
	using System;

	/// <summary>
	/// Factory class for API creation.
	/// </summary>
	public static class ApiFactory
	{
		#region Public Methods

		/// <summary>
		/// Creates required API instance.
		/// </summary>
		/// <param name="name">API name.</param>
		/// <param name="version">API version.</param>
		/// <returns>Instance of API.</returns>
		public static IApi CreateApi(string name, string version)
		{
			// Names and versions compare case-insensitively, so "antibodysearch/v1" and
			// "AntibodySearch/V1" reach the same API; a null name throws before the lookup.
			if (name.ToUpperInvariant() == "ANTIBODYSEARCH")
			{
				return CreateAntibodySearchApi(version);
			}

			// Unknown names surface as exceptions rather than HTTP status codes.
			throw new NotImplementedException("Requested API not implemented.");
		}

		#endregion

		#region Private Methods

		private static IApi CreateAntibodySearchApi(string version)
		{
			if (version.ToUpperInvariant() == "V1")
			{
				return new AntibodySearch.V1.AntibodySearchApi();
			}

			throw new NotImplementedException("Requested API version not implemented.");
		}

		#endregion
	}
}
