/*
 * Turns comma-separated query-string values into five integer id lists for filtering an article
 * list. The caller sets Request and then calls PopulateFilterParameters. That method fills the
 * category ("catid"), product ("pid"), vendor ("vendor"), author ("auid") and article ("aid")
 * lists one after another. Each list is exposed through a get-only property that returns the live
 * List, so callers can read and change it. Calling PopulateFilterParameters again appends to the
 * current contents instead of replacing them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;

namespace ObmeMex.Modules.Articles
{
	/// <summary>
	/// Article list filter parameters.
	/// </summary>
	internal class ArticleListFilterParameters
	{
		/// <summary>
		/// The lists are created empty, so the properties never return null, and an absent
		/// parameter just leaves its list empty.
		/// </summary>
		private List<int> _vendorIdList = new List<int>();
		private List<int> _productIdList = new List<int>();
		private List<int> _categoryIdList = new List<int>();
		private List<int> _authorIdList = new List<int>();
		private List<int> _articleIdList = new List<int>();

        /// <summary>
        /// Gets the list of vendor id.
        /// </summary>
        /// <value>The list of vendor id.</value>
        public List<int> VendorIdList
        {
            get { return _vendorIdList; }
        }

        /// <summary>
        /// Gets the list of product id.
        /// </summary>
        /// <value>The list of product id.</value>
        public List<int> ProductIdList
        {
            get { return _productIdList; }
        }

        /// <summary>
        /// Gets the list of category id.
        /// </summary>
        /// <value>The list of category id.</value>
        public List<int> CategoryIdList
        {
            get { return _categoryIdList; }
        }

        /// <summary>
        /// Gets the list of author id.
        /// </summary>
        /// <value>The list of author id.</value>
        public List<int> AuthorIdList
        {
            get { return _authorIdList; }
        }

        /// <summary>
        /// Gets the list of article id.
        /// </summary>
        /// <value> The list of article id.</value>
        public List<int> ArticleIdList
        {
            get { return _articleIdList; }
        }

		/// <summary>
		/// Gets or sets the request.
		/// </summary>
		/// <value>The request.</value>
		public HttpRequest Request { get; set; }

        /// <summary>
        /// Filters the parameters.
        /// </summary>
        public void PopulateFilterParameters()
        {
            // Request must be set before this call, because every step reads Request.QueryString
            // directly. The steps are independent of each other, so their order only decides which
            // list is filled first.
            PopulateCategotyIds();

            PopulateProductIds();

            PopulateVendorIds();

            PopulateAuthorIds();

            PopulateArticleIds();
        }

        private void PopulateArticleIds()
        {
            // For example, "aid=3,x,,7" splits into "3", "x", "" and "7". TryParse keeps 3 and 7
            // and skips the other pieces without error. Surrounding spaces are accepted, so "3, 7"
            // also gives both values. Duplicates are kept, so "5,5" adds 5 twice.
            if (!string.IsNullOrEmpty(Request.QueryString["aid"]))
            {
                string[] arrArtId = Request.QueryString["aid"].Split(',');
                foreach (string item in arrArtId)
                {
                    int filteredArtId = 0;
                    if (int.TryParse(item, out filteredArtId))
                    {
                        _articleIdList.Add(filteredArtId);
                    }
                }
            }
        }

        private void PopulateVendorIds()
        {
            // Vendor ids follow the same split-and-TryParse rule, so invalid pieces are dropped
            // silently.
            if (!string.IsNullOrEmpty(Request.QueryString["vendor"]))
            {
                string[] arrVensId = Request.QueryString["vendor"].Split(',');
                foreach (string item in arrVensId)
                {
                    int filteredVensId = 0;
                    if (int.TryParse(item, out filteredVensId))
                    {
                        _vendorIdList.Add(filteredVensId);
                    }
                }
            }
        }

        private void PopulateProductIds()
        {
            // Product ids follow the same rule, reading "pid".
            if (!string.IsNullOrEmpty(Request.QueryString["pid"]))
            {
                string[] arrProdId = Request.QueryString["pid"].Split(',');
                foreach (string item in arrProdId)
                {
                    int filteredProdId = 0;
                    if (int.TryParse(item, out filteredProdId))
                    {
                        _productIdList.Add(filteredProdId);
                    }
                }
            }
        }

        private void PopulateCategotyIds()
        {
            // Category ids follow the same rule, reading "catid".
            if (!string.IsNullOrEmpty(Request.QueryString["catid"]))
            {
                string[] arrCatId = Request.QueryString["catid"].Split(',');
                foreach (string item in arrCatId)
                {
                    int filteredCatId = 0;
                    if (int.TryParse(item, out filteredCatId))
                    {
                        _categoryIdList.Add(filteredCatId);
                    }
                }
            }
        }

        private void PopulateAuthorIds()
        {
            if (!string.IsNullOrEmpty(Request.QueryString["auid"]))
            {
                string[] arrAuthId = Request.QueryString["auid"].Split(',');
                foreach (string item in arrAuthId)
                {
                    int filteredAuthId = 0;
                    // Unlike the other lists, author ids are parsed with the invariant culture and
                    // NumberStyles.Integer. The others use the overload that follows the current
                    // culture.
                    if (int.TryParse(item, NumberStyles.Integer, CultureInfo.InvariantCulture, out filteredAuthId))
                    {
                        _authorIdList.Add(filteredAuthId);
                    }
                }
            }
        }
	}
}
