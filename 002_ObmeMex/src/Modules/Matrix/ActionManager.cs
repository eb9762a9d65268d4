/*
 * Loads every lead action source once, at construction: enabled action content for the product,
 * manufacturer, category and site levels, product action URLs for the current user's location, the
 * site's actions, and per-product location restrictions. The lookup methods then answer only from
 * these stored collections and make no further service calls. GetActionContent picks the most
 * specific level that has entries and drops actions whose country flags do not match the given
 * location. GetDefaultAction and GetFeaturedProductClickThroughAction narrow its result. The
 * constructor reads SiteContext.Current, so it needs a current site and user.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Services;
using MelraDex.Web;

namespace ObmeMex.Modules.Matrix
{
	public class ActionManager
	{
	    /// <summary>
	    /// The same productIds string goes to the content, URL and location-restriction queries, so
	    /// all three describe the same set of products.
	    /// </summary>
	    public ActionManager(string productIds, string manufacturerIds, int categoryId)
        {
            LeadService leadService = ServiceFactory.CreateService<LeadService>();
            ProductService productService = ServiceFactory.CreateService<ProductService>();

            this._productActions = leadService.GetEnabledActionContent(ContentType.Product, productIds);
            this._manufacturerActions = leadService.GetEnabledActionContent(ContentType.Manufacturer, manufacturerIds);
            this._categoryActions = leadService.GetEnabledActionContent(ContentType.Category, categoryId.ToString(CultureInfo.InvariantCulture));
            this._siteActions = leadService.GetEnabledActionContent(ContentType.Site, SiteContext.Current.Site.Id.ToString(CultureInfo.InvariantCulture));

            // URLs are filtered by the current user's location here, once, and not by the location
            // later passed to GetActionContent.
            this._productActionUrls = leadService.GetEnabledActionUrl(ContentType.Product, productIds, SiteContext.Current.CurrentUser.Location);

            _actions = leadService.GetActionsForSite(SiteContext.Current.Site.Id);

            _contentLeadActionLocations = productService.GetLeadActionLocationCollectionByProductIdList(productIds);
        }

        private const string FeaturedProductClickThrough = "FeaturedProductClickThrough";
        private ActionContentCollection _productActions;
        private ActionContentCollection _manufacturerActions;
        private ActionContentCollection _categoryActions;
        private ActionContentCollection _siteActions;
        private ActionUrlCollection _productActionUrls;
        private ActionCollection _actions;
        private ContentLeadActionLocationCollection _contentLeadActionLocations;

        public ActionContentCollection GetActionContent(int productId, int manufacturerId, GeoLocation location)
        {
            IEnumerable<ActionContent> actionContentCollection = null;

            // Fallback goes from most to least specific. If product 7 has no entries but
            // manufacturer 3 has two, those two are used and the category and site levels are
            // never consulted.
            actionContentCollection = _productActions.Where(a => a.ContentId == productId);

            if (actionContentCollection.Count() == 0)
            {
                actionContentCollection = _manufacturerActions.Where(a => a.ContentId == manufacturerId);
            }

            if (actionContentCollection.Count() == 0)
            {
                // Category and site collections were loaded for a single id each, so they are
                // taken whole with no id filter.
                actionContentCollection = _categoryActions.Select(a => a);
            }

            if (actionContentCollection.Count() == 0)
            {
                actionContentCollection = _siteActions.Select(a => a);
            }

            ActionContentCollection newCollection = new ActionContentCollection();

            foreach (ActionContent actionContent in actionContentCollection)
            {
                // A restriction row must match this product, the Product content type and this
                // action. When no row exists, the action is kept for every location.
                ContentLeadActionLocation contentLeadActionLocation = _contentLeadActionLocations.FirstOrDefault(
                    clal =>
                        clal.ContentId == productId && clal.ContentType == ContentType.Product &&
                        clal.ActionId == actionContent.ActionId);

                if (contentLeadActionLocation != null)
                {
                    // Each of the four flag pairs is compared by bitwise AND, and one overlapping
                    // bit in any pair keeps the action. For example, CountryFlag1 = 4 and Flag1 =
                    // 6 give 4 & 6 = 4 > 0, so the action is kept. If all four ANDs are 0, it is
                    // dropped.
                    if (((location.CountryFlag1 & contentLeadActionLocation.Flag1) > 0) || ((location.CountryFlag2 & contentLeadActionLocation.Flag2) > 0) || ((location.CountryFlag3 & contentLeadActionLocation.Flag3) > 0) || ((location.CountryFlag4 & contentLeadActionLocation.Flag4) > 0))
                    {
                        newCollection.Add(actionContent);
                    }
                }
                else
                {
                    newCollection.Add(actionContent);
                }
            }

            return newCollection;
        }

        public ActionContent GetDefaultAction(int productId, int manufacturerId, GeoLocation location)
        {
            // Returns the first location-filtered entry marked DefaultAction, in collection order,
            // or null if none is marked.
            return GetActionContent(productId, manufacturerId, location).FirstOrDefault(x => x.DefaultAction);
        }

        public ActionContent GetFeaturedProductClickThroughAction(int productId, int manufacturerId, GeoLocation location)
        {
            ActionContent actionContent = null;

            // Matches the action name exactly. If the site has no such action, the method returns
            // null without filtering any content.
            Action action = _actions.FirstOrDefault(a => a.Name == FeaturedProductClickThrough);

            if (action != null)
            {
                actionContent = GetActionContent(productId, manufacturerId, location).FirstOrDefault(a=> a.ActionId == action.Id);
            }

            return actionContent;
        }

        public ActionUrl GetActionUrl(int productId, int actionId)
        {
            // Null when the product has no URL for this action at the user's location.
            return _productActionUrls.Where(a => a.ContentId == productId && a.ActionId == actionId).FirstOrDefault();
        }

        public Action GetAction(int actionId)
        {
            return _actions.FirstOrDefault(a => a.Id == actionId);
        }
    }
}
