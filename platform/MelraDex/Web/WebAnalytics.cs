/*
 * Collects one page's analytics values and merges the values of several providers into one object.
 * Scalar properties hold single ids, names and flags. The read-only collections gather products,
 * models, events and position maps keyed by id. Merge reads another instance's public properties
 * by reflection and then combines the collections.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using VerticalPlatform.Core.Data.Entities;

namespace MelraDex.Web
{
	/// <summary>Values modules hand to the page's web-analytics code (SiteContext.WebAnalyticsData).</summary>
	public class WebAnalytics
	{
		public string CategoryId { get; set; }
		public string CategoryName { get; set; }
		public string ProductId { get; set; }
		public string ProductName { get; set; }
		public string VendorId { get; set; }
		public string VendorName { get; set; }
		public string VendorProfileType { get; set; }
		public string LeadId { get; set; }
		public string ContentTypeId { get; set; }
		public string ContentId { get; set; }
		public string SearchOptionIds { get; set; }
		public string ProductSearchOptionIds { get; set; }
		public bool MatrixCompressed { get; set; }
		public int CurrentMatrixPageNumber { get; set; }
		public VerticalPlatform.Core.Data.Entities.Action Action { get; set; }
		public Page PreviousPage { get; set; }
		public StringCollection Events { get; } = new StringCollection();
		public List<Product> Products { get; } = new List<Product>();
		public List<Model> Models { get; } = new List<Model>();
		public Dictionary<int, Vendor> Vendors { get; } = new Dictionary<int, Vendor>();
		public Dictionary<int, LeadOriginType> LeadOrigins { get; } = new Dictionary<int, LeadOriginType>();
		public Dictionary<int, int> MatrixPosition { get; } = new Dictionary<int, int>();
		public Dictionary<int, int> VendorGroupPosition { get; } = new Dictionary<int, int>();
		public Dictionary<int, int> MatrixVendorPosition { get; } = new Dictionary<int, int>();
		public Dictionary<int, int> NonFeaturedProductMatrixPosition { get; } = new Dictionary<int, int>();

		/// <summary>Takes in another provider's data: its set values replace these, its events, products, models and keyed entries are added.</summary>
		public void Merge(WebAnalytics other)
		{
			if (other == null)
			{
				return;
			}

			foreach (System.Reflection.PropertyInfo property in typeof(WebAnalytics).GetProperties())
			{
				object value = property.GetValue(other);
				// A value counts as set only when it is not null, an empty string, false or zero,
				// so one provider cannot clear a value another set. Get-only collection properties
				// fail CanWrite and are skipped here. Example: if other's CurrentMatrixPageNumber
				// is 0, this one's 3 stays; if it is 2, it replaces the 3.
				if (property.CanWrite && value != null && !"".Equals(value) && !false.Equals(value) && !0.Equals(value))
				{
					property.SetValue(this, value);
				}
			}

			foreach (string e in other.Events)
			{
				// Events keep the order they first appeared in, and each appears once.
				if (!Events.Contains(e))
				{
					Events.Add(e);
				}
			}

			// Products and models are appended with no duplicate check. The keyed maps below let
			// the later provider's entry win for the same id.
			Products.AddRange(other.Products);
			Models.AddRange(other.Models);
			foreach (var pair in other.Vendors) Vendors[pair.Key] = pair.Value;
			foreach (var pair in other.LeadOrigins) LeadOrigins[pair.Key] = pair.Value;
			foreach (var pair in other.MatrixPosition) MatrixPosition[pair.Key] = pair.Value;
			foreach (var pair in other.VendorGroupPosition) VendorGroupPosition[pair.Key] = pair.Value;
			foreach (var pair in other.MatrixVendorPosition) MatrixVendorPosition[pair.Key] = pair.Value;
			foreach (var pair in other.NonFeaturedProductMatrixPosition) NonFeaturedProductMatrixPosition[pair.Key] = pair.Value;
		}

		/// <summary>Values of VendorProfileType.</summary>
		public const string EnhancedVendorProfile = "Enhanced";
		public const string StandardVendorProfile = "Standard";

		/// <summary>Replaces characters that do not belong in an analytics variable with "-".</summary>
		public static string FormatWebAnalyticsVariable(string text)
		{
			// Each run of other characters becomes one hyphen, so "A&B, Inc." gives "A-B- Inc-".
			// Null or empty text gives an empty string.
			return string.IsNullOrEmpty(text) ? string.Empty : Regex.Replace(text, "[^a-zA-Z0-9\\s]+", "-");
		}
	}
}
