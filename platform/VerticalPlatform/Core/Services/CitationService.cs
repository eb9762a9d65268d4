/*
 * Reads a product's citations from the Citation table through Db. The paged method builds an ORDER
 * BY from the caller's sort text, checked against Citation's public properties, then runs one
 * filter twice: once for the page and once, without paging, for TotalCount.
 */
using System;
using System.Reflection;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class CitationService
	{
		/// <summary>
		/// Rows start..end (1-based) of the product's citations published in the last durationMonths months, sorted by
		/// sortExpression ("Title asc": a Citation property and asc or desc), with TotalCount.
		/// </summary>
		public CitationCollection GetCitationsByProductIdDuration(int productId, int durationMonths, string sortExpression, int start, int end)
		{
			string[] sort = (sortExpression ?? string.Empty).Split(' ');
			PropertyInfo column = typeof(Citation).GetProperty(sort[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			// Only a real property name reaches the SQL, so text naming none, such as "x desc",
			// gives "Title DESC".
			string orderBy = (column == null ? "Title" : column.Name) + (sort.Length > 1 && sort[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC");
			string where = " FROM Citation WHERE ProductId = @pid AND PublishedDate >= @since";
			// The cutoff is today minus durationMonths, as yyyy-MM-dd text.
			string since = DateTime.Today.AddMonths(-durationMonths).ToString("yyyy-MM-dd");
			// start 11 and end 20 give LIMIT 10 OFFSET 10.
			CitationCollection citations = Db.QueryInto<CitationCollection, Citation>("SELECT *" + where + " ORDER BY " + orderBy + " LIMIT @count OFFSET @skip",
				"@pid", productId, "@since", since, "@count", end - start + 1, "@skip", start - 1);
			citations.TotalCount = Convert.ToInt32(Db.Scalar("SELECT COUNT(*)" + where, "@pid", productId, "@since", since));
			return citations;
		}

		public CitationCollection GetCitationsByProductId(int productId)
		{
			return Db.QueryInto<CitationCollection, Citation>("SELECT * FROM Citation WHERE ProductId = @id ORDER BY Id", "@id", productId);
		}
	}
}
