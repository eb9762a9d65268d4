/*
 * Timing record of one search: query and request times for all and featured products, total
 * rendering time, both query texts and extra parameters, with a timestamp.
 */
using System;

namespace VerticalPlatform.Core.Data.Entities
{
	public class SearchPerformance
	{
		public int Id { get; set; }
		public int? AllProductsQueryTime { get; set; }
		public int? AllProductsRequestTime { get; set; }
		public int? FeaturedProductsQueryTime { get; set; }
		public int? FeaturedProductsRequestTime { get; set; }
		public int? TotalRenderingTime { get; set; }
		public string AllProductsQuery { get; set; }
		public string FeaturedProductsQuery { get; set; }
		public string AdditionalParameters { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
