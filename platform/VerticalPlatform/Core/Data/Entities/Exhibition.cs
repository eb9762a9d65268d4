/*
 * A site's trade show with its logo and running dates; ExhibitionCategory rows group its
 * exhibitors under it.
 */
using System;

namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A trade show on a site.</summary>
	public class Exhibition
	{
		public int Id { get; set; }
		public int SiteId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string LogoName { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public bool Enabled { get; set; }
	}
}
