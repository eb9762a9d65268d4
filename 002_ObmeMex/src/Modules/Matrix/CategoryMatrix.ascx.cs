/*
 * Shows a grid of matrix elements for the category named by the "catid" query string, and sets the
 * page and site titles and description from that category. A link is written into each data row as
 * the grid binds. The breadcrumb is built from the query string and a cookie when the host asks
 * for it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using ObmeMex.BreadCrumb;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using MelraDex.Web;
using MelraDex.Web.Helpers;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Matrix
{
    public class CategoryMatrix : ModuleBase, IBreadcrumbProvider
    {
        int _categoryId;
        protected GridView gvCategories;
        CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        Breadcrumb _breadCrumb = new Breadcrumb();

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (Request.QueryString["catid"] != null)
            {
                // A non-numeric or empty catid throws FormatException here, and one outside the
                // Int32 range throws OverflowException; neither is caught.
                _categoryId = Convert.ToInt32(Request.QueryString["catid"], CultureInfo.InvariantCulture);
                // A category id that matches no category returns here, leaving the page as without
                // a catid; everything below assumes a found category.
                Category currentCategory = _categoryService.GetById(_categoryId);
                if (currentCategory == null)
                {
                    return;
                }
                Title = currentCategory.Name;
                SiteContext.Current.Description = currentCategory.Description;
                SiteContext.Current.CurrentPage.Title = currentCategory.Name;

                CategoryMatrixElementCollection matrixElementCollection = new CategoryMatrixElementCollection();

                matrixElementCollection = _categoryService.GetCategoryMatrixElementsByCategoryId(_categoryId);
                // Binding runs on every load, postbacks included, so gvCategories_RowDataBound
                // fires on each request that carries a valid catid.
                gvCategories.DataSource = matrixElementCollection;
                gvCategories.DataBind();
            }

        }

        protected void gvCategories_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows are skipped. The cast assumes each data row's template
            // holds a Literal with ID ltlInformation.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                Literal ltlInformation = (Literal)e.Row.FindControl("ltlInformation");
                StringBuilder builder = new StringBuilder();
                // The markup is the same for every row and does not use the bound matrix element.
                builder.Append("<a href='#'  class=\"getQuoteButton\" ></a>");

                ltlInformation.Text = builder.ToString();
            }
        }

        #region IBreadcrumbProvider Members

        public Breadcrumb GetBreadcrumb()
        {
            // set up the breadcrumb
            BreadcrumbManager breadcrumbManager = new BreadcrumbManager(Request, Response);
            breadcrumbManager.PopulateBreadcrumbItemsUsingQueryString();
            breadcrumbManager.SetBreadcrumbCookie();
            // AddRange appends to the list held in the field, so a second call on the same
            // instance would add the links again.
            _breadCrumb.NavigationLinkList.AddRange(breadcrumbManager.GetNavigationLinks());
            _breadCrumb.CurrentPage = "ProductDirectoryBranch";
            _breadCrumb.IsDisplayCurrentPageAtTheEnd = false;
            return _breadCrumb;
        }

        #endregion
    }
}
