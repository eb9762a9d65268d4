/*
 * Holds one product with its vendor, article, specification and action data for the matrix, and
 * works out from that data which actions the product may show. The vendor, article and
 * specification collections are created empty with the model, and their properties return those
 * same instances, so callers fill them in place. PopulateActionParameters reads the vendor list
 * and the parameter manager to set the disabled flags on a MatrixAction. PopulateProductActions
 * then reads those flags and replaces the product actions only when all three are clear. It
 * therefore has to run after PopulateActionParameters, and both need the vendor list filled first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelraDex.Web;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Collections;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Extensions.Services;
using VerticalPlatform.Core.Configuration;
using VerticalPlatform.Core.Helpers;



namespace ObmeMex.Modules.Matrix
{
    public class ProductModel
    {
        /// <summary>
        /// Gets/sets the product for the matrix.
        /// </summary>
        public Product Product { get; set; }


        /// <summary>
        /// The getter hands out this same instance, so entries added by callers are what the
        /// manufacturer lookups and PopulateActionParameters later read.
        /// </summary>
        private ProductVendorInformationCollection productVendorInformationList = new ProductVendorInformationCollection();

        /// <summary>
        /// Gets a list of vendor information for the matrix.
        /// </summary>
        public ProductVendorInformationCollection ProductVendorInformationList
        {
            get { return productVendorInformationList; }
        }

        private ProductArticleInformationCollection productArticleInformationList = new ProductArticleInformationCollection();

        /// <summary>
        /// Gets a list of articles related to the product.
        /// </summary>
        public ProductArticleInformationCollection ProductArticleInformationList
        {
            get { return productArticleInformationList; }
        }

        /// <summary>
        /// Starts empty and is replaced as a whole by PopulateProductActions when actions are
        /// allowed; otherwise it stays this empty collection.
        /// </summary>
        private ActionInformationCollection productActions = new ActionInformationCollection();

        private SpecificationCollection specificationList = new SpecificationCollection();

        public SpecificationCollection SpecificationList
        {
            get { return specificationList; }
        }

        public Vendor Manufacturer
        {
            get {
                Vendor vendor = null;
                // Takes the first entry whose ProductVendor is flagged as manufacturer; with none,
                // the property returns null.
                var manufacturerInformation = productVendorInformationList.FirstOrDefault(v => v.ProductVendor.IsManufacturer == true);
                if (manufacturerInformation != null)
                    vendor = manufacturerInformation.Vendor;

                return vendor;
            }
        }

        public ProductVendorInformation ManufacturerInformation
        {
            get
            {
                
                // Same search as Manufacturer but returns the whole vendor information entry, or
                // null when no entry is flagged as manufacturer.
                return productVendorInformationList.FirstOrDefault(v => v.ProductVendor.IsManufacturer == true);
               
            }
        }

        public ActionInformationCollection ProductActions
        {
            get
            {
                return productActions;
            }
        }

        /// <summary>
        /// Populate the parameters for the specified matrix action based on the current product.  
        /// </summary>
        public void PopulateActionParameters(MatrixAction matrixAction, ParameterManager parameterManager)
        {
            // Both flags start true and can only be cleared inside the loop, so they stay true
            // when the vendor list is empty or no vendor has Enabled display status.
            matrixAction.AllActionsDisabled = true;
            matrixAction.AllActionsDisabledForManufacturer = true;
            // The product-level flag comes from the product's DisplayActionTop parameter alone;
            // the vendor loop never changes it.
            matrixAction.AllActionsDisabledForProduct = parameterManager.GetBooleanParameterValue(ContentType.Product, Product.Id, ParameterType.DisplayActionTop);

            foreach (ProductVendorInformation productVendorInformation in productVendorInformationList)
            {
                // Once true it is never reset, so it acts as an OR over vendors: vendors with
                // LeadEnabled false, true, false leave it true. Its starting value is whatever the
                // caller set.
                if (matrixAction.LeadEnabled == false)
                    matrixAction.LeadEnabled = productVendorInformation.ProductVendor.LeadEnabled;

                // Becomes true if any vendor has EnableLeadPrimaryContact set; once true, the
                // parameter lookup is skipped for the remaining vendors.
                if (matrixAction.PrimaryLeadEnabled == false &&
                     parameterManager.GetBooleanParameterValue(ContentType.Vendor, productVendorInformation.Vendor.Id, ParameterType.EnableLeadPrimaryContact) == true)
                    matrixAction.PrimaryLeadEnabled = true;

                // Only vendors with Enabled display status count. One such vendor clears
                // AllActionsDisabled, and the manufacturer flag is cleared only when that vendor
                // is also a manufacturer.
                if (parameterManager.GetVendorDisplayStatusParameter(productVendorInformation.Vendor.Id, ParameterType.DisplayStatus) == DisplayStatus.Enabled)
                {
                    if (matrixAction.AllActionsDisabled == true)
                        matrixAction.AllActionsDisabled = false;

                    if (productVendorInformation.ProductVendor.IsManufacturer == true)
                        matrixAction.AllActionsDisabledForManufacturer = false;
                }
            }
        }

        /// <summary>
        /// Populate the product actions for the product.
        /// </summary>
        public void PopulateProductActions(MatrixAction matrixAction, MatrixSettings matrixSettings, DataManager dataManager)
        {
            // Non-null whenever the manufacturer flag below is clear, because
            // PopulateActionParameters clears that flag only for a manufacturer entry in this same
            // list; the branches below dereference its Vendor.
            ProductVendorInformation manufacturerInformation = ManufacturerInformation;

            // An exact, case-sensitive string match, so only "True" turns this on.
            bool includeZoomInts = dataManager.GetParameterManager().GetSiteParameter(ParameterType.FoundationsIncludeZoomInts) == "True";

            // Actions load only when the product, all-vendor and manufacturer flags are all false;
            // otherwise productActions keeps its current value.
            if ((matrixAction.AllActionsDisabledForProduct == false) && (matrixAction.AllActionsDisabled == false) &&
                (matrixAction.AllActionsDisabledForManufacturer == false) )
            {
                ActionInformationCollection actionInformationList = null;

                if (dataManager.ActionManager != null)
                {
                    ActionContentCollection actionContentList = new ActionContentCollection();

                    // A compressed vendor matrix gets the default action plus the featured
                    // click-through action. The zoom setting gets only the default action, and the
                    // remaining case gets the full action content list. A null single action is
                    // skipped rather than added.
                    if (matrixSettings.RenderVendorCompressedMatrix)
                    {
                        ActionContent defaultActionContent = dataManager.ActionManager.GetDefaultAction(Product.Id, manufacturerInformation.Vendor.Id, SiteContext.Current.CurrentUser.Location);
                        if(defaultActionContent != null)
                            actionContentList.Add(defaultActionContent);

                        ActionContent clickThroughActionContent = dataManager.ActionManager.GetFeaturedProductClickThroughAction(Product.Id, manufacturerInformation.Vendor.Id, SiteContext.Current.CurrentUser.Location);
                        if (clickThroughActionContent != null)
                            actionContentList.Add(clickThroughActionContent);
                    }
                    else if (includeZoomInts)
                    {
                        ActionContent defaultActionContent = dataManager.ActionManager.GetDefaultAction(Product.Id, manufacturerInformation.Vendor.Id, SiteContext.Current.CurrentUser.Location);
                        if (defaultActionContent != null)
                            actionContentList.Add(defaultActionContent);
                    }
                    else
                    {
                        actionContentList.AddRange(dataManager.ActionManager.GetActionContent(Product.Id, manufacturerInformation.Vendor.Id, SiteContext.Current.CurrentUser.Location));
                    }

                    actionInformationList = new ActionInformationCollection();

                    foreach (ActionContent actionContent in actionContentList)
                    {
                        ActionInformation actionInformation = new ActionInformation();
                        actionInformation.ActionContent = actionContent;
                        // Each content entry is resolved to its action; CTR actions also get a URL
                        // built from the product and action ids.
                        actionInformation.Action = dataManager.ActionManager.GetAction(actionContent.ActionId);
                        if (actionInformation.Action.ActionType == ActionType.CTR)
                        {
                            actionInformation.ActionUrl = dataManager.ActionManager.GetActionUrl(Product.Id, actionContent.ActionId);
                        }
                        actionInformationList.Add(actionInformation);
                    }
                }
                else
                {
                    // With no ActionManager, the data manager builds the list for the product and
                    // manufacturer directly.
                    actionInformationList = dataManager.GetActionInformationList(Product.Id, manufacturerInformation.Vendor.Id);
                }

                // Replaces the earlier collection rather than merging into it.
                productActions = actionInformationList;
            }
        }

        public Boolean IsAdditionalProduct { get; set; }

        /// <summary>
        /// Identifies the product as a featured product.
        /// </summary>
        public Boolean IsFeaturedProduct { get; set; }

        /// <summary>
        /// Identifies the product as being in the featured set but outside of the max capped featured products.
        /// </summary>
        public Boolean IsFeaturedProductOutsideCappedFeatured { get; set; }
        public int ProductCountFromVendor { get; set; }
        public string RenderedProductsForVendor { get; set; }
    }
}
