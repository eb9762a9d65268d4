/*
 * Renders a vendor's visible, enabled, trade-flagged specifications for the vendor id in the
 * "vendor" query value. Plain specifications go into one titled ul; expanded-view specifications
 * become separate divs after it. Output is built in a string writer and put into a literal.
 * IsEmpty reports true when the vendor id is invalid, the product service declines the module, or
 * nothing was written.
 */
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;
using MelraDex.Web.Providers;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Search;
using VerticalPlatform.Core.Utilities;
using VerticalPlatform.Core.Web;

namespace ObmeMex.Modules.VendorDetail
{
	/// <summary>
	/// Display a vendor's specifications.
	/// </summary>
	public class VendorDetailSpecification : ModuleBase
	{
		#region Fields
		private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
		/// <summary>
		/// Stays 0 when the query value is missing or not an integer, which skips rendering.
		/// </summary>
		private int _vendorId;
		private string _emptySpecText;
		/// <summary>
		/// Backs the IsEmpty override and is set only in OnLoad.
		/// </summary>
		private bool _isEmpty;

		#endregion

		#region Constants
		private const string SpecListCssClass = "vendorSpecificationList";
		private const string SpecListTitleCssClass = "vendorSpecificationListHeader";
		private const string SpecRowCssClass = "vendorSpecificationRow";
		private const string ExpandedSpecItemCssClass = "vendorExpandedSpecificationRow";
		private const string ExpandedSpecItemHeaderCssClass = "vendorExpandedSpecificationHeader";
		private const string AlternatingRowCssClass = "alternatingRow";
		private const string EvenRowCssClass = "even";
		private const string ClearfixCssClass = "clearfix";
		private const string RowHeaderCssClass = "label_header";
		#endregion

		#region Controls
		protected Literal vendorDetailSpecificationModuleLiteral;
		#endregion

		#region Properties

		/// <summary>
		/// Get the specified text to use for empty specification text
		/// </summary>
		private string EmptySpecText
		{
			// Caches the site's empty-spec text. A null or empty result isn't kept, so the lookup
			// repeats on each access until a non-empty value is found.
			get
			{
				if (string.IsNullOrEmpty(_emptySpecText))
				{
                    SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, ParameterType.EmptySpecText);

					if (siteParameter != null)
					{
						_emptySpecText = siteParameter.ParameterValue;
					}
				}

				return _emptySpecText;
			}
		}
		#endregion

		#region Override Properties

		public override bool IsEmpty
		{
			get { return _isEmpty; }
		}
		#endregion

		#region Page Event Handlers

		/// <summary>
		/// Handles the Page's Load event.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Set before rendering because RenderRowSpecifications writes Title as the list
			// header.
			Title = "Company Specifications";
			LoadQueryStringParameters();

			// The product service decides, from the vendor, the show-specifications setting and
			// the current page name, whether this module renders.
			if (_vendorId > 0 && _productService.ShouldRenderVendorProfileModule(_vendorId, VendorProfileDisplaySettings.ShowProductSpecifications, SiteContext.Current.CurrentPage.Name))
			{
				using (HtmlTextWriter writer = new HtmlTextWriter(new StringWriter(CultureInfo.InvariantCulture)))
				{
					RenderModule(writer);
					// If every specification was filtered out, nothing was written, and the module
					// reports itself empty instead of setting the literal.
					if (!string.IsNullOrEmpty(writer.InnerWriter.ToString()))
					{
						vendorDetailSpecificationModuleLiteral.Text = writer.InnerWriter.ToString();
					}
					else
					{
						_isEmpty = true;
					}
				}
			}
			else
			{
				_isEmpty = true;
			}

            UpdateDependentModules();
		}
		#endregion

		#region Helper Methods

		/// <summary>
		/// Generates the html for the vendor's specifications
		/// </summary>
		/// <param name="htmlWriter"></param>
		private void RenderModule(HtmlTextWriter htmlWriter)
		{
			// The bitwise test requires the Trade flag to be set in DisplayOptions. Other flags
			// may also be set.
			IEnumerable<SpecificationInformation> displayItems = _productService.GetSpecificationInformation(ContentType.Vendor, _vendorId)
				.Where(si => si.SpecificationType.IsVisible && si.SpecificationType.Enabled && (si.Specification.DisplayOptions & (long)SpecificationDisplayOption.Trade) == (long)SpecificationDisplayOption.Trade);

			// Splits the items into row and expanded lists. Rows are written first, so the ul
			// always precedes the expanded divs.
			var specRows = displayItems.Where(vs => !vs.SpecificationType.IsExpandedView).ToList();
			var specsExpandedItems = displayItems.Where(vs => vs.SpecificationType.IsExpandedView).ToList();


			RenderRowSpecifications(htmlWriter, specRows);
			RenderExpandedViewSpecs(htmlWriter, specsExpandedItems);
		}

		/// <summary>
		/// Renders one vendor specification row
		/// </summary>
		/// <param name="htmlWriter"></param>
		/// <param name="spec"></param>
		/// <param name="alternateRow"></param>
		private void RenderSingleSpecification(HtmlTextWriter htmlWriter, SpecificationInformation spec, bool alternateRow)
		{
			// Skips specs that RenderSpec rejects, such as an empty value whose type doesn't allow
			// empty display.
			if (RenderSpec(spec))
			{
				if (string.IsNullOrEmpty(spec.Specification.SpecificationValue))
				{
					// This changes the spec object itself. If no empty-spec text is configured,
					// the value stays empty and the span below is written empty.
					spec.Specification.SpecificationValue = EmptySpecText;
				}

				string alternateRowClass = alternateRow ? AlternatingRowCssClass : EvenRowCssClass;
				// For example, the first row gets the class "vendorSpecificationRow clearfix
				// alternatingRow".
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, string.Format("{0} {1} {2}", SpecRowCssClass, ClearfixCssClass, alternateRowClass));
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

				// Begin: Specification Row
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, RowHeaderCssClass); // .label_header { float: left; }
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
				htmlWriter.WriteEncodedText(spec.SpecificationType.SpecType);
				htmlWriter.RenderEndTag(); // </span>

				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
				if (!string.IsNullOrEmpty(spec.Specification.SpecificationValue))
				{
					htmlWriter.WriteEncodedText(spec.Specification.SpecificationValue);
				}
				htmlWriter.RenderEndTag(); // </span>
				// End: Specification Row

				htmlWriter.RenderEndTag(); // </li>
			}
		}

		private void RenderRowSpecifications(HtmlTextWriter htmlWriter, List<SpecificationInformation> vendorSpecRowItems)
		{
			// An empty list writes no ul and no header.
			if (vendorSpecRowItems.Any())
			{
				// Begin: Specification List
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, SpecListCssClass);
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

				//<li class="vendorSpecificationListHeader clearfix even">Company Specifications</li>
				htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, string.Format("{0} {1} {2}", SpecListTitleCssClass, ClearfixCssClass, EvenRowCssClass));
				htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
				htmlWriter.WriteEncodedText(Title);
				htmlWriter.RenderEndTag(); // </li>

				foreach (SpecificationInformation spec in vendorSpecRowItems)
				{
					// The index parity picks the row class. Index 0 gives Convert.ToBoolean(0) ==
					// false, which is true, so "alternatingRow". Index 1 gives false, so "even".
					RenderSingleSpecification(htmlWriter, spec, Convert.ToBoolean(vendorSpecRowItems.IndexOf(spec) % 2) == false);
				}

				htmlWriter.RenderEndTag(); // </ul>
				// End: Specification List
			}
		}

		private void RenderExpandedViewSpecs(HtmlTextWriter htmlWriter, List<SpecificationInformation> vendorSpecExpandedItems)
		{
			// Each expanded spec gets its own div with an h3 holding the type name, followed by a
			// span holding the value. None of them is wrapped in a list.
			foreach (SpecificationInformation spec in vendorSpecExpandedItems)
			{
				if (RenderSpec(spec))
				{
					if (string.IsNullOrEmpty(spec.Specification.SpecificationValue))
					{
						spec.Specification.SpecificationValue = EmptySpecText;
					}

					// Begin: Specification Row
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ExpandedSpecItemCssClass); // .vendorExpandedSpecificationRow
					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ClearfixCssClass); // .clearfix
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

					htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, ExpandedSpecItemHeaderCssClass); // .vendorExpandedSpecificationHeader
					htmlWriter.RenderBeginTag(HtmlTextWriterTag.H3);
					htmlWriter.WriteEncodedText(spec.SpecificationType.SpecType);
					htmlWriter.RenderEndTag(); // </h3>

					htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
					if (!string.IsNullOrEmpty(spec.Specification.SpecificationValue))
					{
						htmlWriter.WriteEncodedText(spec.Specification.SpecificationValue);
					}
					htmlWriter.RenderEndTag(); // </span>

					htmlWriter.RenderEndTag(); // </div>
					// End: Specification Row

				}
			}
		}

		/// <summary>
		/// Return a bool indicating whether a spec should be rendered in the list.
		/// </summary>
		/// <param name="specInfo"></param>
		/// <returns>bool</returns>
		private bool RenderSpec(SpecificationInformation specInfo)
		{
			bool renderSpec = true;

			// A spec is rejected if it or either of its parts is null. It is also rejected if its
			// value is empty and its type's DisplayEmpty is false. An empty value with
			// DisplayEmpty true is still rendered.
			if (specInfo == null || specInfo.Specification == null || specInfo.SpecificationType == null ||
				(string.IsNullOrEmpty(specInfo.Specification.SpecificationValue) && specInfo.SpecificationType.DisplayEmpty == false))
			{
				renderSpec = false;
			}

			return renderSpec;
		}
		#endregion

		/// <summary>
		/// Loads the query string parameters
		/// </summary>
		private void LoadQueryStringParameters()
		{
			int vendorId = 0;

			// Only a positive parsed value later enables rendering. A zero or negative id leaves
			// the module empty.
			if (!string.IsNullOrEmpty(Request.QueryString["vendor"]) && int.TryParse(Request.QueryString["vendor"], out vendorId))
			{
				_vendorId = vendorId;
			}
		}
	}
}
