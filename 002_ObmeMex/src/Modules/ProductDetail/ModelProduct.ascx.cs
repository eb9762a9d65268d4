/*
 * Builds a model comparison table for a product page. It first renders a heading into a literal,
 * then fills a server table with one header row, a row per enabled model (plus rows for other
 * models that only have specification values), a column per specification type and a final column
 * holding each model's call-to-action. OnLoad runs the steps in a fixed order. Name and catalog
 * rows come first, then specification values padded into their columns, then every row padded to
 * the header's width, and only then the action cell, so it lines up under the last header cell.
 * Two hashtables carry the layout between steps: model id to row index, and specification type id
 * to column order. Click-through links register tracking objects whose script is added to the page
 * scripts at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Services.Entities;
using VerticalPlatform.Core.Web.UI;
using MelraDex.Web;
using MelraDex.Web.UI;
using System.Text;
using System.Globalization;
using VerticalPlatform.Core.Data.Collections;

namespace ObmeMex.Modules.ProductDetail
{
  public class ModelProduct : ModuleBase
  {
        private SiteService _siteService = ServiceFactory.CreateService<SiteService>();
        private ProductService _productService = ServiceFactory.CreateService<ProductService>();
        private CategoryService _categoryService = ServiceFactory.CreateService<CategoryService>();
        private LeadService _leadService = ServiceFactory.CreateService<LeadService>();
        private UrlService _urlService = ServiceFactory.CreateService<UrlService>();
        /// <summary>
        /// Collects tracking objects for click-through links between BeginTrackingScript and
        /// EndTrackingScript in PopulateModelColumn; its finished code is read in
        /// AddStartupScripts.
        /// </summary>
        private ClickThroughTrackingCodeBuilder clickThroughTracking = new ClickThroughTrackingCodeBuilder();

        protected System.Web.UI.HtmlControls.HtmlGenericControl divModelProduct;
        protected Literal ltlModelProduct;
        protected Table tblModelProducts;
       
        #region Private Properties
        /// <summary>
        /// Maps a model id to the index of its row in tblModelProducts; index 0 is the header row,
        /// so no model maps to 0, which CheckModelIsExists relies on as its not-found value.
        /// </summary>
        private Hashtable _modelHashtable = new Hashtable();
        /// <summary>
        /// Maps a specification type id to its 1-based order among the specification columns,
        /// assigned in the order PopulateModelSpecification meets the types.
        /// </summary>
        private Hashtable _specTypeHashtable = new Hashtable();
        /// <summary>
        /// Set by SetParameterValues from the product-vendor's ShowGetQuote; it keeps its previous
        /// value when no product-vendor record is found.
        /// </summary>
        private bool _secondaryLeadEnabled;
        /// <summary>
        /// Set by SetParameterValues from the category's DirectClick parameter and read by
        /// RenderLeadButton, so SetParameterValues must run first.
        /// </summary>
        private bool _directClickThrough;
        private int _productId;
        private int _categoryId;
        /// <summary>
        /// True when the product has no models or none of its models is enabled.
        /// </summary>
        private bool _isEmpty;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }
        /// <summary>
        /// Read lazily from the pid query value and cached; a 0 counts as not yet read, so it is
        /// parsed again on each access. A non-numeric value makes Convert.ToInt32 throw a
        /// FormatException.
        /// </summary>
        private int ProductId
        {
            get
            {
                if (_productId == 0 && !String.IsNullOrEmpty(Request.QueryString["pid"]))
                    _productId = Convert.ToInt32(Request.QueryString["pid"], CultureInfo.InvariantCulture);
                return _productId;
            }
        }

        private bool FeaturedItemRenderedOutsideFeaturedBlock
        {
            get
            {
                bool firofb = false;
                // Any non-empty firofb value, even "false", turns this on.
                if (!String.IsNullOrEmpty(Request.QueryString["firofb"]))
                {
                    firofb = true;
                }
                return firofb;
            }
        }

        private int CategoryId
        {
            get
            {
                int outPut = 0;
                // The ncatid value wins over catid; a missing or non-integer ncatid falls back to
                // catid, and 0 is returned when neither parses. A result of 0 is not cached, so
                // the query string is read again next time.
                if (_categoryId == 0)
                {
                    //Check whether it is navigation category id
                    if (!String.IsNullOrEmpty(Request.QueryString["ncatid"]) && int.TryParse(Request.QueryString["ncatid"], out outPut))
                    {
                        _categoryId = outPut;
                    }
                    else if (!String.IsNullOrEmpty(Request.QueryString["catid"]) && int.TryParse(Request.QueryString["catid"], out outPut))
                    {
                        _categoryId = outPut;
                    }
                }
                return _categoryId;
            }
        }
        #endregion

        #region Overriden Methods

        protected override void OnLoad(EventArgs e)
        {

            // Times the whole load, including the path without models, and logs it under Load.
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

            sw.Start();

            base.OnLoad(e);

            if (_productService.GetProduct(ProductId).HasModel)
            {
                // The heading is rendered to a string and placed in the literal, apart from the
                // table control.
                HtmlTextWriter writer = new HtmlTextWriter(new System.IO.StringWriter(CultureInfo.InvariantCulture));
                RenderModule(writer);
                ltlModelProduct.Text = writer.InnerWriter.ToString();
                // Rows must exist before specification cells are added, and rows must be padded to
                // the header width before PopulateModelColumn appends the action cell;
                // AddStartupScripts needs the tracking code gathered by PopulateModelColumn.
                CreateModelTableStructure();
                PopulateModelSpecification();
                FillMissingCells();
                PopulateModelColumn();
                AddStartupScripts();
            }
            else
            {
                // Without models nothing is rendered into the literal or the table and IsEmpty
                // reports true.
                _isEmpty = true;
            }

            sw.Stop();

            base.LogTime((int)sw.ElapsedMilliseconds, "Load");
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the stored row index, or 0 when the model has no row yet; 0 works as the
        /// not-found value because row 0 is always the header.
        /// </summary>
        private static int CheckModelIsExists(Hashtable modelTable, int modelId)
        {
            if (modelTable.ContainsKey(modelId))
                return (int)modelTable[modelId];
            else
                return 0;
        } //End:CheckModelIsExists()

        /// <summary>
        /// Unboxes the stored order; PopulateModelSpecification adds each type id just before its
        /// lookups, so the key is present there.
        /// </summary>
        private static int FindSpecificationTypeCellNumber(Hashtable specificationTable, int specificationTypeId)
        {
            return (int)specificationTable[specificationTypeId];
        } //End:FindSpecificationTypeCellNumber()

        private static void PopulateDataCell(TableRow tableRow, string value)
        {
            TableCell cell = new TableCell();
            cell.Text = value;
            tableRow.Cells.Add(cell);
        } //End:PopulateDataCell()

        /// <summary>
        /// Inserts at a given cell index; CreateModelTableStructure uses 0 then 1 on an empty row,
        /// giving name then catalog number.
        /// </summary>
        private static void PopulateDataCell(TableRow tableRow, string value, int position)
        {
            TableCell cell = new TableCell();
            cell.Text = value;
            tableRow.Cells.AddAt(position, cell);
        } //End:PopulateDataCell()

        /// <summary>
        /// Wraps the link in a modelProductSpan span; rel=nofollow is added only for click-through
        /// actions whose URL UrlHelper reports as external. The link text is written raw, not
        /// encoded.
        /// </summary>
        private static void RenderSingleSpecificationLink(HtmlTextWriter writer, string value, string url, string linkClass, string id, bool newWindow, bool isClickThroughAction = false)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "modelProductSpan");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (!String.IsNullOrEmpty(linkClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, linkClass);
            if (!String.IsNullOrEmpty(id))
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            if (newWindow)
                writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");
            if (isClickThroughAction && UrlHelper.IsExternalUrl(url))
                writer.AddAttribute(HtmlTextWriterAttribute.Rel, "nofollow");
            writer.RenderBeginTag(HtmlTextWriterTag.A);
            writer.Write(value);
            writer.RenderEndTag();
            writer.RenderEndTag();
        } //End:RenderSingleSpecificationLink()

        private static void RenderLink(HtmlTextWriter writer, string displayText, string id, string title, string url, string cssClass)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, url);
            if (!String.IsNullOrEmpty(title))
                writer.AddAttribute(HtmlTextWriterAttribute.Title, title);
            if (!String.IsNullOrEmpty(id))
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
            if (!String.IsNullOrEmpty(cssClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.A);

            writer.Write(displayText);
            writer.RenderEndTag();
        } //End:RenderLink()

        /// <summary>
        /// Text is HTML-encoded unless a first flag of false is passed; with no flag it is encoded.
        /// </summary>
        private static void RenderSpanTag(HtmlTextWriter writer, string cssClass, string value, params bool[] encode)
        {
            if (!String.IsNullOrEmpty(cssClass))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, cssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            if (encode != null && encode.Length > 0)
            {
                if (encode[0])
                    writer.WriteEncodedText(value);
                else
                    writer.Write(value);
            }
            else
            {
                writer.WriteEncodedText(value);
            }
            writer.RenderEndTag();
        } //End:RenderSpanTag()

        /// <summary>
        /// Groups the specifications by type id and then by value string, so a value shared by
        /// several models becomes one list holding each model's specification. LINQ grouping keeps
        /// groups in order of first appearance. For example (type 5, "10 mm", model A), (5, "10
        /// mm", B), (7, "Steel", A) give {5: {"10 mm": [A, B]}, 7: {"Steel": [A]}}.
        /// </summary>
        private static Dictionary<int, Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>>> Pivot(VerticalPlatform.Core.Data.Collections.SpecificationCollection specificationCollection)
        {
            Dictionary<int, Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>>> returnData = new Dictionary<int, Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>>>();
            var pivot =
                from spec in specificationCollection
                group spec by spec.SpecificationTypeId into g
                select g;

            foreach (var specTypeGroup in pivot)
            {
                Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>> specDictionary = new Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>>();
                returnData.Add(specTypeGroup.Key, specDictionary);
                var grouped =
                  from spec in specTypeGroup
                  group spec by spec.SpecificationValue into g
                  select g;

                foreach (var specValueGroup in grouped)
                {
                    specDictionary.Add(specValueGroup.Key, specValueGroup.ToList());
                }
            }

            return returnData;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Writes the heading as encoded text: the module Title, or a fixed default when Title is
        /// null or empty.
        /// </summary>
        private void RenderModule(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "modelProductHeader clearfix");
            writer.RenderBeginTag(HtmlTextWriterTag.H2);
            if (String.IsNullOrEmpty(Title))
            {
                writer.WriteEncodedText("Model Specific Information");
            }
            else
            {
                writer.WriteEncodedText(Title);
            }
            writer.RenderEndTag();
        }

        /// <summary>
        /// Adds one header cell per specification type and one cell per value into the owning
        /// model's row. Types are numbered 1, 2, ... in the order the pivot yields them. A model id
        /// found in the specifications without a row from CreateModelTableStructure, such as one
        /// that is not enabled, gets a new header-styled row at the end with no name or catalog
        /// cells. Its first padding then fills those two cells with "-".
        /// </summary>
        private void PopulateModelSpecification()
        {
            Dictionary<int, Dictionary<string, List<VerticalPlatform.Core.Data.Entities.Specification>>> specData = Pivot(_productService.GetAllModelSpecificationByProductId(ProductId));

            TableRow tableRow = new TableRow();
            VerticalPlatform.Core.Data.Entities.SpecificationType specType;
            // Rows[0] is the header row built by CreateModelTableStructure, so type names follow
            // Model Name and Catalog Number.
            TableHeaderRow tobj = tblModelProducts.Rows[0] as TableHeaderRow;

            int modelOrder = tblModelProducts.Rows.Count; // the index the next new row gets (after the header and the model rows)
            int specTypeOrder = 1;
            int modelId = 0;

            foreach (var sp in specData)
            {
                specType = _productService.GetSpecificationType(sp.Key);
                PopulateDataCell(tobj, specType.SpecType);
                // Recording the order before the inner loops lets FindSpecificationTypeCellNumber
                // place every value of this type.
                _specTypeHashtable.Add(specType.Id, specTypeOrder);
                specTypeOrder++;
                foreach (var item in sp.Value)
                {
                    foreach (VerticalPlatform.Core.Data.Entities.Specification spec in item.Value)
                    {
                        modelId = spec.ContentId;
                        // Each specification's ContentId is used as the id of the model whose row
                        // receives the value.
                        if (CheckModelIsExists(_modelHashtable, modelId) == 0)
                        {
                            _modelHashtable.Add(modelId, modelOrder);
                            tableRow = new TableHeaderRow();
                            tableRow.ID = modelId.ToString(CultureInfo.CurrentCulture);
                            tblModelProducts.Rows.Add(tableRow);
                            modelOrder++;
                        }
                        else
                        {
                            tableRow = tblModelProducts.Rows[CheckModelIsExists(_modelHashtable, modelId)];
                        }
                        // The type numbered n has its column after the two fixed ones, at cell
                        // n + 1. When the row has fewer cells before it, the shortfall is filled
                        // with "-". For example, a model row holds name and catalog number (2
                        // cells), so a type numbered 1 gives 0 and the value is appended as the
                        // third cell, and a type numbered 2 gives 1 "-" under the first type.
                        int difference = FindSpecificationTypeCellNumber(_specTypeHashtable, specType.Id) + 1 - tableRow.Cells.Count;

                        // When the row already reaches the type's cell, difference is 0 or less
                        // and nothing is padded; a second value for the same type and model gives
                        // -1 and is appended after the first, in the next column.
                        for (int i = 0; i < difference; i++)
                        {
                            PopulateDataCell(tableRow, "-");
                        }

                        PopulateDataCell(tableRow, item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the table with the header row at index 0, then adds enabled models at indices 1,
        /// 2, ... in collection order, recording each in _modelHashtable. Odd indices get
        /// modelProductRow and even ones also get alternatingRow, so the first model is plain and
        /// the second alternates.
        /// </summary>
        private void CreateModelTableStructure()
        {
            TableHeaderRow tableRow = new TableHeaderRow();
            PopulateDataCell(tableRow, "Model Name");
            PopulateDataCell(tableRow, "Catalog Number");
            tblModelProducts.Rows.Add(tableRow);
            tableRow.CssClass = "modelProductHeaderRow";
            int modelOrder = 1;

            ModelCollection models = _productService.GetModelByProductId(ProductId);
            // With no enabled models the header row is still built and the later steps still run;
            // only IsEmpty changes.
            if (models.Count(x=>x.Enabled) == 0)
            {
                _isEmpty = true;
            }

            foreach (Model item in models.Where(x=>x.Enabled))
            {
                TableRow modelRow = new TableRow();

                if (modelOrder % 2 == 0)
                {
                    modelRow.CssClass = "modelProductRow alternatingRow";
                }
                else
                {
                    modelRow.CssClass = "modelProductRow";
                }
                
                PopulateDataCell(modelRow, item.Name, 0);
                PopulateDataCell(modelRow, item.CatalogNumber, 1);
                // Rows are appended in sequence, so inserting at modelOrder puts the row at the
                // end and the index stored below matches its position.
                tblModelProducts.Rows.AddAt(modelOrder, modelRow);
                _modelHashtable.Add(item.Id, modelOrder);
                modelOrder++;
            }
        }

        /// <summary>
        /// Adds the action header cell, written raw and hence with an HTML entity. Each mapped
        /// model's action markup is then rendered to a string and appended as a raw cell to that
        /// model's row. Hashtable order is not fixed, but each row is reached through its stored
        /// index, so placement does not depend on it. Product, manufacturer and category are
        /// fetched once and shared by every row.
        /// </summary>
        private void PopulateModelColumn()
        {
            PopulateDataCell(tblModelProducts.Rows[0], "Get&nbsp;Quote");

            //Loop through models
            ModelCollection models = _productService.GetModelByProductId(ProductId);
            Product product = _productService.GetProduct(ProductId);
            Vendor manufacturer = _productService.GetManufacturer(ProductId);
            VerticalPlatform.Core.Data.Entities.Category category = _categoryService.GetById(CategoryId);

            // Tracking objects that PopulateDefaultActionList adds for click-through links are
            // collected between these two calls.
            clickThroughTracking.BeginTrackingScript(ModuleInstanceId);

            foreach (DictionaryEntry item in _modelHashtable)
            {
                TableRow tblRow = tblModelProducts.Rows[(int)item.Value];

                HtmlTextWriter writer = new HtmlTextWriter(new System.IO.StringWriter(CultureInfo.InvariantCulture));
                // The model is matched by id in the product's model collection, which is not
                // filtered by Enabled here.
                PopulateDefaultActionList(writer, product, manufacturer, category, models.Where(x => x.Id.Equals((int)item.Key)).First());
                PopulateDataCell(tblRow, writer.InnerWriter.ToString());
            }

            clickThroughTracking.EndTrackingScript();
        }

        /// <summary>
        /// Pads every row, header included, with "-" up to the header's cell count, which is 2 plus
        /// the number of specification types. With 2 types a row of 3 cells gets one "-". Rows
        /// longer than the header are left as they are.
        /// </summary>
        private void FillMissingCells()
        {
            int maxCell = tblModelProducts.Rows[0].Cells.Count;

            foreach (TableRow item in tblModelProducts.Rows)
            {
                if (item.Cells.Count != maxCell)
                {
                    int difference = maxCell - item.Cells.Count;

                    for (int i = 0; i < difference; i++)
                    {
                        PopulateDataCell(item, "-");
                    }
                }
            }
        }

        /// <summary>
        /// Registers a jQuery ready handler that attaches clickThroughTrack to .modelProductModule
        /// elements, followed by the collected tracking code. Nothing is added when no code was
        /// produced, and the CompressModel key is registered once per page; when it is already
        /// present this instance's code is not added.
        /// </summary>
        private void AddStartupScripts()
        {
            string trackingScript = clickThroughTracking.GetTrackingCode();

            if (!string.IsNullOrEmpty(trackingScript))
            {
                string trackingKey = "CompressModel";
                if (!SiteContext.Current.PageScripts.ContainsKey(trackingKey))
                {
                    string script = "$(document).ready(function() {$(\".modelProductModule\").clickThroughTrack({});});" + trackingScript;
                    SiteContext.Current.PageScripts.Add(trackingKey, script);
                }
            }
        }

        /// <summary>
        /// Writes one model's action cell. An encoded "Inquire" span is written when actions are
        /// disabled for the vendor or the product, no enabled default action is found, or the
        /// action is neither a lead form nor a click-through with a URL. PrimaryLeadForm, or
        /// SecondaryLeadForm while secondary leads are enabled, becomes a styled button. Any other
        /// lead form, including a secondary one while they are off, becomes a lead link.
        /// </summary>
        private void PopulateDefaultActionList(HtmlTextWriter writer, VerticalPlatform.Core.Data.Entities.Product product, Vendor vendor, VerticalPlatform.Core.Data.Entities.Category category, VerticalPlatform.Core.Data.Entities.Model model)
        {
            bool allActionDisableProduct = _productService.IsAllActionsDisableProduct(product.Id);
            bool allActionDisabled = _productService.IsAllActionsDisable(vendor.Id);
            string cssClass = string.Empty;
            bool actionFound = false;
            // Must run before the secondary-lead check below and before RenderLeadButton, which
            // read the flags set here.
            SetParameterValues(product.Id, vendor.Id, category.Id);
            if (!allActionDisabled && !allActionDisableProduct)
            {
                ActionInformation actionInfomation = GetDefaultActionInfomation(product.Id, vendor.Id, category.Id, model.Id);

                if (actionInfomation != null && actionInfomation.Action != null && actionInfomation.ActionContent != null && actionInfomation.ActionContent.Enabled)
                {
                    if (actionInfomation.Action.ActionType == ActionType.LeadForm)
                    {
                        if (actionInfomation.Action.Name == "PrimaryLeadForm")
                        {
                            cssClass = "button primary";
                            RenderLeadButton(writer, product, vendor.Id, actionInfomation.Action.Name, cssClass, category.Id, model);
                            actionFound = true;
                        }
                        else if (actionInfomation.Action.Name == "SecondaryLeadForm" && _secondaryLeadEnabled)
                        {
                            cssClass = "button secondary";
                            RenderLeadButton(writer, product, vendor.Id, actionInfomation.Action.Name, cssClass, category.Id, model);
                            actionFound = true;
                        }
                        else
                        {
                            RenderLeadLink(writer, vendor.Id, actionInfomation.Action, model);
                            actionFound = true;
                        }
                    }
                    else if (actionInfomation.Action.ActionType == ActionType.ClickThrough && actionInfomation.ActionUrl != null && !string.IsNullOrEmpty(actionInfomation.ActionUrl.Url))
                    {
                        // The tracking object carries category, product, vendor, model and the
                        // firofb flag, and the created id ties the rendered link to it; the link
                        // opens in a new window when the action URL asks for it.
                        clickThroughTracking.AddTrackingObject(category, product, vendor, 0, model, 0, FeaturedItemRenderedOutsideFeaturedBlock, 0);
                        clickThroughTracking.AddTrackingObject(actionInfomation.Action, false);
                        string id = _leadService.CreateClickthroughLinkId(product.Id, actionInfomation.Action.Id, ModuleInstanceId, false, false, model.Id);
                        cssClass = "modelClickThrough clickthrough";
                        RenderSingleSpecificationLink(writer, actionInfomation.Action.Title, actionInfomation.ActionUrl.Url, cssClass, id, actionInfomation.ActionUrl.NewWindow, true);
                        actionFound = true;
                    }
                }
                if (!actionFound)
                {
                    RenderSpanTag(writer, string.Empty, "Inquire", true);
                }
            }
            else
            {
                RenderSpanTag(writer, string.Empty, "Inquire", true);
            }
        }

        /// <summary>
        /// Links to this model's lead form, with the action title as both text and tooltip and a
        /// CSS class of "button" plus the action name.
        /// </summary>
        private void RenderLeadLink(HtmlTextWriter htmlWriter, int vendorId, VerticalPlatform.Core.Data.Entities.Action action, VerticalPlatform.Core.Data.Entities.Model model)
        {
            string leadTypeUrl = string.Empty;
            string caption = string.Empty;
            StringBuilder cssClass = new StringBuilder();
            cssClass.Append("button " + action.Name);

            leadTypeUrl = UrlBuilder.GetLeadFormUrl(SiteId, action.Name, model.Id.ToString(CultureInfo.InvariantCulture), CategoryId, vendorId, (int)ContentType.Model, string.Empty);

            caption = action.Title;
            RenderLink(htmlWriter, caption, string.Empty, caption, leadTypeUrl, cssClass.ToString());
        }

        /// <summary>
        /// Each flag is overwritten only when a record or non-empty parameter exists; otherwise it
        /// keeps its previous value, false at first. Convert.ToBoolean accepts only "true" or
        /// "false" in any case and throws a FormatException for other text.
        /// </summary>
        private void SetParameterValues(int productId, int vendorId, int categoryId)
        {
            ProductVendor productVendor = _productService.GetProductVendor(productId, vendorId);
            if (productVendor != null)
                _secondaryLeadEnabled = productVendor.ShowGetQuote;
            var directClickParameter = _categoryService.GetCategoryParameter(categoryId, VerticalPlatform.Core.Data.Entities.ParameterType.DirectClick);
            if (directClickParameter != null && !String.IsNullOrEmpty(directClickParameter.ParameterValue))
            {
                _directClickThrough = Convert.ToBoolean(directClickParameter.ParameterValue, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Passes the ids of model, product, manufacturer, category and site keyed by content type;
        /// how they are ranked is left to the lead service.
        /// </summary>
        private ActionInformation GetDefaultActionInfomation(int productId, int manufacturerId, int categoryId, int modelId)
        {
            Dictionary<VerticalPlatform.Core.Data.Entities.ContentType, int> actionPriorityDictionary = new Dictionary<VerticalPlatform.Core.Data.Entities.ContentType, int>();
            actionPriorityDictionary.Add(ContentType.Model, modelId);
            actionPriorityDictionary.Add(ContentType.Product, productId);
            actionPriorityDictionary.Add(ContentType.Manufacturer, manufacturerId);
            actionPriorityDictionary.Add(ContentType.Category, categoryId);
            actionPriorityDictionary.Add(ContentType.Site, SiteId);
            return _leadService.GetModelDefaultActionInformation(actionPriorityDictionary);
        }

        /// <summary>
        /// With direct click-through on and a product website URL found for the current user's
        /// location, the button links there with the direct-click caption and an extra
        /// leadClickThrough class. Otherwise it links to the model's lead form, captioned by
        /// GetPrimaryLeadCaption for PrimaryLeadForm and by GetSecondaryLeadCaption for any other
        /// type. Either way it opens in the same window and gets rel=nofollow only for an external
        /// URL.
        /// </summary>
        private void RenderLeadButton(HtmlTextWriter htmlWriter, VerticalPlatform.Core.Data.Entities.Product product, int vendorId, string leadType, string cssClass, int categoryId, VerticalPlatform.Core.Data.Entities.Model model)
        {
            string url = string.Empty;
            string caption = string.Empty;
            string directClickThroughUrl = string.Empty;
            
            if (_directClickThrough)
            {
                // Doing direct click through
                directClickThroughUrl = _urlService.GetProductWebsiteUrl(product.Id, vendorId, SiteContext.Current.CurrentUser.Location);
            }

            if (_directClickThrough && !String.IsNullOrEmpty(directClickThroughUrl))
            {
                url = directClickThroughUrl;
                caption = GetDirectClickThroughCaption();
                cssClass = String.Format(CultureInfo.InvariantCulture, "{0} leadClickThrough", cssClass);
            }
            else
            {
                url = UrlBuilder.GetLeadFormUrl(SiteContext.Current.Site.Id, leadType, model.Id.ToString(CultureInfo.InvariantCulture), categoryId, vendorId, (int)ContentType.Model, string.Empty);
                if (leadType == "PrimaryLeadForm")
                {
                    caption = GetPrimaryLeadCaption(categoryId);
                }
                else
                {
                    caption = GetSecondaryLeadCaption();
                }
            }
            RenderSingleSpecificationLink(htmlWriter, caption, url, cssClass, String.Empty, false, true);
        }

        /// <summary>
        /// Uses the site's SecondaryLeadCaption parameter, or "Get Quote" when it is missing or
        /// empty.
        /// </summary>
        private string GetSecondaryLeadCaption()
        {
            VerticalPlatform.Core.Data.Entities.Parameters.SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, VerticalPlatform.Core.Data.Entities.ParameterType.SecondaryLeadCaption);
            string caption = "Get Quote";
            if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                caption = siteParameter.ParameterValue;
            }
            return caption;
        }

        /// <summary>
        /// Uses the site's DirectClickButtonCaption parameter, or "Product Info" when it is missing
        /// or empty.
        /// </summary>
        private string GetDirectClickThroughCaption()
        {
            string caption = "Product Info";
            VerticalPlatform.Core.Data.Entities.Parameters.SiteParameter siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, VerticalPlatform.Core.Data.Entities.ParameterType.DirectClickButtonCaption);
            if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
            {
                caption = siteParameter.ParameterValue;
            }
            return caption;
        }

        /// <summary>
        /// The category's LeadCaptionText parameter wins; the site's parameter is read only when
        /// the category's is missing or empty, and "Request Quote" is the last fallback.
        /// </summary>
        private string GetPrimaryLeadCaption(int categoryId)
        {
            VerticalPlatform.Core.Data.Entities.Parameters.SiteParameter siteParameter = null;
            string caption = "Request Quote";
            VerticalPlatform.Core.Data.Entities.Parameters.CategoryParameter primaryLeadCaption = _categoryService.GetCategoryParameter(categoryId, VerticalPlatform.Core.Data.Entities.ParameterType.LeadCaptionText);
            if (primaryLeadCaption != null && !string.IsNullOrEmpty(primaryLeadCaption.ParameterValue))
            {
                caption = primaryLeadCaption.ParameterValue;
            }
            else
            {
                siteParameter = _siteService.GetSiteParameter(SiteContext.Current.Site.Id, VerticalPlatform.Core.Data.Entities.ParameterType.LeadCaptionText);
                if (siteParameter != null && !string.IsNullOrEmpty(siteParameter.ParameterValue))
                {
                    caption = siteParameter.ParameterValue;
                }
            }
            return caption;
        }
        #endregion
  }
}
