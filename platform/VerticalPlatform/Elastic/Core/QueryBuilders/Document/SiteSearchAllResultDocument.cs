namespace VerticalPlatform.Elastic.Core.QueryBuilders.Document
{
	/// <summary>A hit of an all-content search: its content type's name (and article type name) and the hit.</summary>
	public class SiteSearchAllResultDocument
	{
		public string ContentType { get; set; }
		public string ArticleTypeName { get; set; }
		public SiteSearchCommonResultDocument CommonResult { get; set; }
	}
}
