/*
 * Lists the vendors of one category in a grid. OnLoad reads catid and loads the category, then
 * sets the page title and description and binds the grid to vendor information sorted by the
 * sortby value, or by Rank when none is given. The row-bound handler points the header's vendor
 * name link at a name-sorted url for the same category. For each data row it writes addresses and
 * a phone number and picks a CSS class from vendor rank and row parity. The control also supplies
 * a breadcrumb built from the query string.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;
using ObmeMex.BreadCrumb;
using System.Globalization;

namespace ObmeMex.Modules.Matrix
{
    /// <summary>
    /// Vendor matrix user control.
    /// </summary>
    public partial class VendorMatrix : ModuleBase, IBreadcrumbProvider
    {
        private const string CssFeaturedRow = "featuredRow";
        private const string CssStandardRow = "standardRow";
        private const string CssMinimizedRow = "minimizedRow";
        private const string CssAlternatingRow = "alternatingRow";
        /// <summary>
        /// Vendor ranks with their own row styles; every other rank gets the minimized style.
        /// </summary>
        private const int FeaturedRank = 3;
        private const int StandardRank = 2;
        private const string SortByKey = "sortby";
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private Breadcrumb _breadCrumb = new Breadcrumb();
        /// <summary>
        /// Stays zero when catid is absent; the header sort link is built from this value.
        /// </summary>
        private int _categoryId = 0;

        /// <summary>
        /// Triggers when this page OnLoad event get fired.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Request.QueryString["catid"] != null)
            {
                // Convert.ToInt32 throws on a catid that is not an integer or is out of range,
                // rather than falling back to zero.
                _categoryId = Convert.ToInt32(Request.QueryString["catid"], System.Globalization.CultureInfo.InvariantCulture);
                Category currentCategory = _categoryService.GetById(_categoryId);
                if (currentCategory == null)
                {
                    return;
                }
                StringBuilder title = new StringBuilder();
                // A category id that matches no category returns above, leaving the page as without
                // a catid; the title, description and grid below all assume a found category.
                title.Append(string.Format(CultureInfo.CurrentCulture, "Vendors of {0}", currentCategory.Name));
                Title = title.ToString();
                SiteContext.Current.Description = currentCategory.Description;

                SiteContext.Current.CurrentPage.Title = currentCategory.Name;

                // Rank is the default sort, and any sortby value is passed to the service
                // unchanged.
                string sortByKey = "Rank";
                if (Request.QueryString.Get(SortByKey) != null)
                {
                 sortByKey = Request.QueryString.Get(SortByKey);
                }
                VendorInformationCollection vendors = new VendorInformationCollection();
                vendors = ServiceFactory.CreateService<ProductService>().GetVendorInformationByCategoryId(_categoryId, sortByKey);
                // DataBind raises RowDataBound for each row, and that handler does the per-row
                // formatting.
                gvVendors.DataSource = vendors;
                gvVendors.DataBind();
            }
        }

        protected void gvVendors_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // The header's vendor name link reloads the same category sorted by name.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                NameValueCollection col = new NameValueCollection();
                col.Add(SortByKey, "Name");
                ((HyperLink)e.Row.FindControl("lnkVendorName")).NavigateUrl = UrlBuilder.GetVendorMatrixUrl(_categoryId, col);
            }
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var vendorContactInformation = ((ContactInformation)DataBinder.Eval(e.Row.DataItem, "ContactInformation"));
                Literal ltlVendorAddress = (Literal)e.Row.FindControl("ltlVendorAddress");
                AddressInformationCollection addresses = new AddressInformationCollection();

                // Each address becomes its own paragraph appended to the literal, and empty parts
                // are skipped. For example, Address1 "1 Main St", City "Springfield", no country
                // and PostalCode "12345" give " <p>1 Main St, Springfield, 12345 </p>".
                foreach (AddressInformation addressInfo in vendorContactInformation.Addresses)
                {
                    Address address = addressInfo.Address;
                    StringBuilder temp = new StringBuilder();
                    // A null address appends an empty string, so it adds nothing to the cell.
                    if (address != null)
                    {
                        temp.Append(" <p>");
                        if (!string.IsNullOrEmpty(address.Address1))
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", address.Address1));
                        }
                        if (!string.IsNullOrEmpty(address.Address2))
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", address.Address2));
                        }
                        if (!string.IsNullOrEmpty(address.City))
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", address.City));
                        }
                        if (!string.IsNullOrEmpty(address.State))
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0}, ", address.State));
                        }
                        // Country id zero is skipped; any other id triggers a name lookup, and an
                        // unknown id gives an empty name followed by a comma.
                        if (address.Country != 0)
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0},", GetCountryName(address.Country)));
                        }
                        if (!string.IsNullOrEmpty(address.PostalCode))
                        {
                            temp.Append(string.Format(CultureInfo.CurrentCulture, "{0} ", address.PostalCode));
                        }
                        temp.Append("</p>");
                    }
                    ltlVendorAddress.Text = ltlVendorAddress.Text + temp.ToString();
                }

                Literal ltlVendorPhone = (Literal)e.Row.FindControl("ltlVendorPhone");
                PhoneInformationCollection phoneCollection = new PhoneInformationCollection();

                foreach (PhoneInformation phoneInfo in vendorContactInformation.Phones)
                {
                    Phone phone = phoneInfo.Phone;
                    if (phone != null)
                    {
                        // Each phone replaces the previous text, so only the last non-null phone
                        // is shown.
                        ltlVendorPhone.Text = phone.Number.ToString();
                    }
                }

                Vendor vendor = (Vendor)DataBinder.Eval(e.Row.DataItem, "Vendor");
                int rank = vendor.Rank;
                // The class is chosen by rank first and then by row parity. For example, rank 3 at
                // row index 1 gets "featuredRow alternatingRow", rank 2 at index 0 gets
                // "standardRow", and rank 1 gets "minimizedRow alternatingRow" at index 0 but only
                // "minimizedRow" at index 1.
                if (rank == FeaturedRank && e.Row.RowIndex % 2 == 1)
                {
                    e.Row.CssClass = CssFeaturedRow + " " + CssAlternatingRow;
                }
                else if (rank == FeaturedRank)
                {
                    e.Row.CssClass = CssFeaturedRow;
                }
                else if (rank == StandardRank && e.Row.RowIndex % 2 == 1)
                {
                    e.Row.CssClass = CssStandardRow + " " + CssAlternatingRow;
                }
                else if (rank == StandardRank)
                {
                    e.Row.CssClass = CssStandardRow;
                }
                else if (e.Row.RowIndex % 2 == 1)
                {
                    e.Row.CssClass = CssMinimizedRow;
                }
                else
                {
                    e.Row.CssClass = CssMinimizedRow + " " + CssAlternatingRow;
                }
            }
        }

        /// <summary>
        /// Gets the country name by id.
        /// </summary>
        /// <param name="countryId">Country id.</param>
        /// <returns>Country name.</returns> 
        private static string GetCountryName(int countryId)
        {
            // A new LocationService is created for each lookup, so every address with a country
            // makes its own call.
            Country country = ServiceFactory.CreateService<LocationService>().GetCountry(countryId);
            if (country != null)
            {
                return country.Name;
            }
            return string.Empty;
        }

        public Breadcrumb GetBreadcrumb()
        {
            // The manager reads the request and writes a cookie to the response; its items are
            // populated from the query string before the cookie is set.
            BreadcrumbManager breadcrumbManager = new BreadcrumbManager(this.Request, this.Response);
            breadcrumbManager.PopulateBreadcrumbItemsUsingQueryString();
            breadcrumbManager.SetBreadcrumbCookie();

            // Links are appended to the field's list, so each call on the same instance adds them
            // again.
            this._breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            this._breadCrumb.CurrentPage = "ProductDirectoryBranch";
            this._breadCrumb.IsDisplayCurrentPageAtTheEnd = false;

            return this._breadCrumb;
        }
    }
}
