namespace VerticalPlatform.Core.Data.Entities
{
	public class Site
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Code { get; set; }
		public int? HomepageId { get; set; }
		/// <summary>The site is served over https.</summary>
		public bool IsHttps { get; set; }
		/// <summary>File name of the site's logo under ~/Media/{Id}/Sites/; none shows the site's name.</summary>
		public string HeaderImage { get; set; }
		/// <summary>The base URL of the site's files on the media server.</summary>
		public string MediaUrl { get; set; }
	}
}
