namespace MelraDex.Web.Api.AntibodySearch
{
	using AutoMapper;
	using VerticalPlatform.Core.Data.Entities;
	using MelraDex.Web.Api.AntibodySearch.Document;

	/// <summary>
	/// Defines object mapping profiles for <see cref="SearchHelper"/>.
	/// </summary>
	public static class SearchHelperAutoMapperProfile
	{
		#region Public Methods

		/// <summary>
		/// Initializes Auto Mapper.
		/// </summary>
		/// <returns>Auto Mapper configuration.</returns>
		public static MapperConfiguration InitializeAutoMapper()
		{
			// A new configuration is built on every call; both maps rely on matching member names.
			return new MapperConfiguration(cfg =>
			{
				cfg.CreateMap<SearchGroup, SearchGroupDoc>();
				cfg.CreateMap<SearchOption, SearchOptionDoc>();
			});
		}

		#endregion
	}
}
