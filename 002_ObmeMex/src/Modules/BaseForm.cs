/*
 * Builds an HTML form at run time from a tree of pages, panels and fields, and reads the posted
 * values back on the return trip. RenderForm walks the pages, and RenderElements and RenderPanel
 * recurse with a nesting level that picks the wrapper markup. Each field renderer loads the stored
 * field entity, adds markup and server controls to FormPlaceholder, appends the UI field and the
 * entity to two parallel collections at the same index, and queues client validation script. On
 * postback RenderForm must run again before ValidateAndReadPostBackData, because that method walks
 * those collections and finds controls by the ids given while rendering. It sends each value into
 * the user profile, the lead or user field lists, or formData. OnPreRender, which needs all
 * rendering done, wraps the queued script into a validation function and a document-ready block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Web;
using System.Text;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using VerticalPlatform;
using VerticalPlatform.Caching;
using VerticalPlatform.Core.Common;
using VerticalPlatform.Extensibility;
using VerticalPlatform.UI.Forms.Core;
using VerticalPlatform.UI.Forms.Core.Data;
using MelraDex.Web.UI;
using VerticalPlatform.Core.Services;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using MelraDex.Web;
using VerticalPlatform.Messaging.Services;

using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using Ionic.Zip;

using Field = VerticalPlatform.UI.Forms.Core.Field;
using Panel = VerticalPlatform.UI.Forms.Core.Panel;
using Form = VerticalPlatform.UI.Forms.Core.Form;


namespace ObmeMex.Modules
{
    /// <summary>
    /// Many protected virtual members here have empty bodies or return empty values, such as
    /// Submit, ShowNextPage, GetUserFieldValue and the Set... value hooks. Without an override,
    /// controls are not prefilled and the server click handlers do nothing. The private render and
    /// read methods hold the shared logic and only call these hooks at fixed points.
    /// </summary>
    public class BaseForm : ModuleBase
    {
        #region private variables
        /// <summary>
        /// Holds JavaScript statements that must run once the page has loaded: showing the first
        /// page, date pickers, "other" text boxes, rating and content picker plugins. OnPreRender
        /// wraps them in a single $(document).ready block, and only when at least one statement was
        /// added.
        /// </summary>
        private StringBuilder _startupScripts = new StringBuilder();
        /// <summary>
        /// Only ValidateFileUploadData appends to this, and it joins messages with no separator.
        /// That is why each of its messages ends with a trailing space, or in one case is taken
        /// as-is from the field's RegularExpressionMessage.
        /// </summary>
        protected StringBuilder validationMessages = new StringBuilder();
        /// <summary>
        /// Each entry is a statement of the form "isValid = &lt;call&gt; &amp;&amp; isValid;".
        /// OnPreRender puts them in that order inside the body of VP.Forms.BaseForm.ClientValidate.
        /// </summary>
        protected StringBuilder _clientScripts = new StringBuilder();
        /// <summary>
        /// Only the last rendered page that has an error message keeps its value here, with
        /// newlines removed.
        /// </summary>
        private string _pageErrorMessage;
        /// <summary>
        /// Counts every top-level element of the form definition, including any that are not pages
        /// and so are skipped when rendering.
        /// </summary>
        protected int _numberOfPages;
        /// <summary>
        /// Keyed by field id and filled with Dictionary.Add, so a second entry for the same field
        /// id in one instance throws ArgumentException. Review forms, ratings and content pickers
        /// write here instead of to the lead or user collections.
        /// </summary>
        protected Dictionary<int, FieldInfo> formData = new Dictionary<int, FieldInfo>();
        /// <summary>
        /// Keyed by the posted file name. Bytes are stored before the image checks run, so a file
        /// that then fails the size-in-pixels or image test still stays in the dictionary.
        /// </summary>
        protected Dictionary<string, byte[]> uploadedFiles = new Dictionary<string, byte[]>();

        /// <summary>
        /// This list and _formFieldCollection are parallel. Index i in both refers to the same
        /// field, because every renderer appends to both in one step, and only when the field
        /// entity was found. The read pass relies on this pairing when it indexes both with the
        /// same fieldIndex.
        /// </summary>
        protected Collection<VerticalPlatform.Core.Data.Entities.Field> _fieldCollection = new Collection<VerticalPlatform.Core.Data.Entities.Field>();
        protected Collection<VerticalPlatform.UI.Forms.Core.Field> _formFieldCollection = new Collection<VerticalPlatform.UI.Forms.Core.Field>();

        /// <summary>
        /// Created lazily by InitializeUserProfile the first time a predefined field is read. It
        /// stays null if the form has no predefined fields, or if it is a review form.
        /// </summary>
        protected PublicUserProfile _userProfile;
        protected string _userEmail;

        /// <summary>
        /// Set when text boxes with predefined ids 18 and 20 are rendered, using ClientID values
        /// read after the box is in the control tree. OnPreRender adds the password match check
        /// only when both confirm values are set.
        /// </summary>
        protected string _confirmPasswordTextBoxId;
        protected string _passwordTextBoxId;
        protected string _confirmPasswordListId;
        protected string _passwordListId;

        /// <summary>
        /// Raw posted values of the two password boxes, filled by ReadPredefinedFieldData for
        /// predefined ids 18 and 20.
        /// </summary>
        protected string _userPassword;
        protected string _userConfirmPassword;

        /// <summary>
        /// Set only from predefined field 22, and true only when the posted value is exactly "True"
        /// (see GetBoolean).
        /// </summary>
        protected bool _submitLeadsForOtherVendorProducts;

        /// <summary>
        /// Both collections start null and are created on the first lead or user field read. A form
        /// with no such fields leaves them null.
        /// </summary>
        protected LeadFieldInformationCollection _leadFieldInformationCollection;
        protected PublicUserFieldInformationCollection _userFieldInformationCollection;

        /// <summary>
        /// Each instance creates its own services when it is constructed.
        /// BindCountriesToDropDownList still creates a separate UserService for region lookups.
        /// </summary>
        protected FieldService _fieldService = ServiceFactory.CreateService<FieldService>();
        protected UserService _userService = ServiceFactory.CreateService<UserService>();
        protected LocationService _locationService = ServiceFactory.CreateService<LocationService>();
        protected ProductService _productService = ServiceFactory.CreateService<ProductService>();
        #endregion

        #region properties
        /// <summary>
        /// Must be assigned before RenderForm runs, because every renderer writes into it.
        /// SetLabelAttributes also searches it for the label literals it rewrites.
        /// </summary>
        protected PlaceHolder FormPlaceholder { get; set; }

        /// <summary>
        /// When true, every page is rendered at once and Next and Prev run in script. When false,
        /// only the page whose index equals pageId is rendered, and Next and Prev post back to the
        /// server.
        /// </summary>
        protected bool IsClientSidePaging { get; set; }

        /// <summary>
        /// When set to ContentType.Reviews, RenderField loads the review author before each field.
        /// ReadPostBackData also sends values into formData instead of the lead or profile paths.
        /// </summary>
        protected virtual ContentType? FormType { get; set; }

        protected virtual Author ReviewAuthor { get; set; }

        /// <summary>
        /// Written as is into the maxlength attribute of every file input, using invariant digits.
        /// </summary>
        protected virtual int MaxFilesInFileuploader { get; set; }
        #endregion

        #region public Methods
        /// <summary>
        /// Renders the form.
        /// </summary>
        /// <param name="formDefinition">The form definition.</param>
        internal void RenderForm(Form formDefinition, int pageId)
        {
            // A null definition, or one with no children, leaves the placeholder and all collected
            // state untouched.
            if (formDefinition != null && formDefinition.Children.Count() > 0)
            {
                // Clears earlier output so a repeated call does not duplicate markup. The field
                // collections and script buffers are not reset here.
                FormPlaceholder.Controls.Clear();
                RenderPages(formDefinition.Children, pageId);
            }
        }
        #endregion

        #region private method
        /// <summary>
        /// Renders the pages.
        /// </summary>
        /// <param name="elements">The elements.</param>
        /// <param name="pageId">The page id.</param>
        private void RenderPages(FormElement[] elements, int pageId)
        {
            // pageId is matched against this same zero-based index. For example, children [Page,
            // Page] with pageId 1 and server paging render only the second page.
            _numberOfPages = elements.Length;

            for (int elementIndex = 0; elementIndex < elements.Length; elementIndex++)
            {
                // Elements that are not pages are skipped, but they still use up an index, which
                // affects both the pageId match and the "p_" ids.
                VerticalPlatform.UI.Forms.Core.Page pageInfo = elements[elementIndex] as VerticalPlatform.UI.Forms.Core.Page;

                if (pageInfo != null)
                {
                    // With server paging the test reduces to elementIndex == pageId. A pageId
                    // outside the range renders nothing.
                    if (IsClientSidePaging ||
                        (!IsClientSidePaging && elementIndex == pageId))
                    {
                        if (!string.IsNullOrEmpty(pageInfo.ErrorMessage))
                        {
                            _pageErrorMessage = pageInfo.ErrorMessage.Replace("\n", string.Empty);
                        }

                        string cssClass = "formHolder module";
                        if (!string.IsNullOrEmpty(pageInfo.CssClass))
                        {
                            cssClass += " " + pageInfo.CssClass;
                        }

                        // This id is the root of every nested id. For example, the third child of
                        // page 0 becomes "p_0_2", and its second child becomes "p_0_2_1".
                        string pageElementId = "p_" + elementIndex.ToString();

                        FormPlaceholder.Controls.Add(new LiteralControl("<div id=\"" + pageElementId + "\"" + "class=\"" + cssClass + "\">"));
                        // Page error text is kept in a hidden div for the client script. This copy
                        // is not stripped of newlines, unlike _pageErrorMessage.
                        FormPlaceholder.Controls.Add(new LiteralControl("<div style=\"display:none;\"" + "class=\"hiddenPageError\">" + pageInfo.ErrorMessage + "</div>"));
                        FormPlaceholder.Controls.Add(new LiteralControl("<h1>" + pageInfo.Title + "</h1>"));
                        FormPlaceholder.Controls.Add(new LiteralControl("<ul class=\"formList\">"));

                        // Page children start at level 0 with no list id, so each top-level panel
                        // becomes an li and sets the list id for everything inside it.
                        RenderElements(pageInfo.Children, 0, pageElementId, string.Empty, pageElementId);

                        FormPlaceholder.Controls.Add(new LiteralControl("</ul>"));
                        FormPlaceholder.Controls.Add(new LiteralControl("</div>"));



                        // Only index 0 is shown at start, so a form whose first element is not a
                        // page queues no ShowPage call.
                        if (IsClientSidePaging && elementIndex == 0)
                        {
                            _startupScripts.Append("VP.Forms.BaseForm.ShowPage('" + pageElementId + "');");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders the elements.
        /// </summary>
        /// <param name="elements">The elements.</param>
        private void RenderElements(FormElement[] elements, int level, string pageId, string listId, string parentId)
        {
            // This pairing state links a label to the next field. It lives only within one list of
            // siblings and is passed by reference into RenderPanelField.
            string previousControlId = string.Empty;
            FieldType previousFieldType = FieldType.None;
            bool isPreviousControlRequired = false;

            for (int elementIndex = 0; elementIndex < elements.Length; elementIndex++)
            {
                // A panel breaks any label and field pairing, so a label is never linked to a
                // field on the other side of a panel.
                if (elements[elementIndex] is Panel)
                {
                    previousControlId = string.Empty;
                    previousFieldType = FieldType.None;
                    isPreviousControlRequired = false;

                    Panel moduleInfo = elements[elementIndex] as Panel;
                    RenderPanel(moduleInfo, level, elementIndex, pageId, listId, parentId);
                }
                else if (elements[elementIndex] is Field)
                {
                    Field formField = elements[elementIndex] as Field;
                    RenderPanelField(formField, ref previousFieldType, ref previousControlId, ref isPreviousControlRequired, level, elementIndex, pageId, listId, parentId);
                }
            }
        }

        /// <summary>
        /// The level picks the wrapper. Level 0 is an li with an id, level 1 is an inputElements
        /// div, level 2 is a oneColumn or twoColumn div, and level 3 is a column div chosen by
        /// index. Deeper panels return without any output. Children normally go one level deeper. A
        /// two-column top-level panel jumps them to level 3, so child panels 0 and 1 become column1
        /// and column2 directly.
        /// </summary>
        protected virtual void RenderPanel(Panel panel, int level, int elementIndex, string pageId, string listId, string parentId)
        {
            string elementId = parentId + "_" + elementIndex.ToString();
            int childLevel = 1;

            if (level == 0)
            {
                // When a top-level panel holds only a content break, that break is first rendered
                // before the panel's li opens. The required flag is discarded.
                if (panel.Children != null && panel.Children.Length == 1 && (panel.Children[0] as Field)?.FieldType == FieldType.ContentBreak)
                {
                    this.RenderField(panel.Children[0] as Field, level + 1, elementIndex, pageId, listId, parentId, out _);
                }
                string cssClass = "module";
                if (!string.IsNullOrEmpty(panel.CssClass))
                {
                    cssClass = cssClass + " " + panel.CssClass;
                }
                if (panel.Collapsible)
                {
                    cssClass += " collapsible";
                }
                // Every validator below this panel reports to this li id, so the client script can
                // mark the whole list item. Lower levels pass listId through unchanged.
                listId = elementId;
                FormPlaceholder.Controls.Add(new LiteralControl("<li id=\"" + elementId + "\"" +
                    " class=\"" + cssClass + "\">"));

                // Opens two divs here, which the matching branch after the children closes. Both
                // branches test the same panel.Columns value, so the markup stays balanced.
                if (panel.Columns == 2)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"twoColumn module\">"));
                    childLevel = 3;
                }
            }
            else if (level == 1)
            {
                FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements\">"));
            }
            else if (level == 2)
            {
                string divClass = "oneColumn";
                if (panel.Columns == 2)
                {
                    divClass = "twoColumn";
                }
                FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"" + divClass + " module\">"));
            }
            else if (level == 3)
            {
                // Any index other than 1 gets column1, so a third child panel at level 3 is also
                // styled as column1.
                string cssClass = "column1";
                if (elementIndex == 1)
                {
                    cssClass = "column2";
                }
                FormPlaceholder.Controls.Add(new LiteralControl("<div id=\"" + elementId + "\"" +
                       " class=\"" + cssClass + "\">"));
            }
            else
            {
                // Returning here also skips the closing tags, which is consistent only because
                // nothing was opened for these levels.
                return;
            }

            if (panel.Children.Length > 0)
            {
                RenderElements(panel.Children, level + childLevel, pageId, listId, elementId);
            }

            // The closing markup mirrors the opening. An li, plus two divs when two-column, is
            // closed at level 0, and a single div is closed at levels 1 to 3.
            if (level == 0)
            {
                if (panel.Columns == 2)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
                FormPlaceholder.Controls.Add(new LiteralControl("</li>"));
            }
            else
            {
                FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
            }
        }

        /// <summary>
        /// Links a label with the input next to it, in pairs by sibling index: index 0 with 1, 2
        /// with 3, and so on. On an even index both previous and current hold the same element, so
        /// nothing is linked. On the odd index the pair is checked in either order. For example,
        /// [label, TextBox] calls SetLabelAttributes(labelId, textBoxId, required), and [TextBox,
        /// label] calls SetLabelAttributes(labelId, textBoxId, textBoxRequired).
        /// </summary>
        private void RenderPanelField(Field formField, ref FieldType previousFieldType, ref string previousControlId, ref bool isPreviousControlRequired, int level, int elementIndex, string pageId, string listId, string parentId)
        {
            FieldType currentFieldType = FieldType.None;
            string currentControlId = string.Empty;
            bool isCurrentControlRequired = false;

            bool isRequired;

            if (elementIndex % 2 == 0)
            {
                previousFieldType = formField.FieldType;
                previousControlId = this.RenderField(formField, level, elementIndex, pageId, listId, parentId, out isRequired);
                isPreviousControlRequired = isRequired;

                currentFieldType = previousFieldType;
                currentControlId = previousControlId;
                isCurrentControlRequired = isPreviousControlRequired;
            }
            else
            {
                currentFieldType = formField.FieldType;
                currentControlId = this.RenderField(formField, level, elementIndex, pageId, listId, parentId, out isRequired);
                isCurrentControlRequired = isRequired;
            }


            // A RadioButtonList is linked only when the label comes before it. Also, several field
            // types return no control id, so their labels get only the required asterisk and no
            // "for" attribute.
            if (previousFieldType != FieldType.None && currentFieldType != FieldType.None)
            {
                switch (previousFieldType)
                {
                    case FieldType.FormField:
                        switch (currentFieldType)
                        {
                            case FieldType.DropDownList:
                            case FieldType.TextBox:
                            case FieldType.CheckBoxList:
                            case FieldType.TextArea:
                            case FieldType.RadioButtonList:
                            case FieldType.DateTime:
                            case FieldType.FileUpload:
                            case FieldType.Rating:
                            case FieldType.ContentPicker:
                                SetLabelAttributes(previousControlId, currentControlId, isCurrentControlRequired);
                                break;

                            default:
                                break;
                        }
                        break;

                    case FieldType.DropDownList:
                    case FieldType.TextBox:
                    case FieldType.CheckBoxList:
                    case FieldType.TextArea:
                    case FieldType.DateTime:
                    case FieldType.FileUpload:
                    case FieldType.Rating:
                    case FieldType.ContentPicker:
                        if (currentFieldType == FieldType.FormField)
                        {
                            SetLabelAttributes(currentControlId, previousControlId, isPreviousControlRequired);
                        }
                        break;

                    default:
                        break;
                }
            }
            // These writes reach the caller through the ref parameters. After an odd index the
            // value is replaced again by the next even index, so pairs never overlap.
            previousFieldType = currentFieldType;
            previousControlId = currentControlId;
            isPreviousControlRequired = isCurrentControlRequired;
        }

        /// <summary>
        /// Renders the field.
        /// </summary>
        /// <param name="formField">The form field.</param>
        private string RenderField(Field formField, int level, int elementIndex, string pageId, string listId, string parentId, out bool isRequired)
        {
            // On review forms the author is loaded once for every rendered field, not once per
            // form.
            if (this.FormType.HasValue && this.FormType.Value == ContentType.Reviews)
            {
                LoadReviewAuthor();
            }
            isRequired = false;
            string controlId = string.Empty;

            // Only labels, text boxes, drop-down lists, text areas and date pickers return a
            // control id. Every other type returns an empty string, which SetLabelAttributes
            // treats as "no for attribute". Types with no case render nothing.
            switch (formField.FieldType)
            {
                case FieldType.FormField:
                    controlId = RenderLabel(formField, elementIndex, parentId);
                    break;

                case FieldType.TextBox:
                    controlId = RenderTextBox(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.DropDownList:
                    controlId = RenderDropDownList(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.Html:
                    RenderDescription(formField);
                    break;

                case FieldType.TextArea:
                    controlId = RenderTextArea(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.CheckBoxList:
                    RenderCheckBoxList(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.RadioButtonList:
                    RenderRadioButtonList(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.ContentBlock:
                    RenderHtml(formField);
                    break;

                case FieldType.Button:
                    RenderButton(formField, level, pageId, parentId);
                    break;

                case FieldType.ContentBreak:
                    RenderBreak(formField);
                    break;

                case FieldType.DateTime:
                    controlId = RenderDatePicker(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.Placeholder:
                    RenderPlaceholder(formField, listId, parentId, out isRequired);
                    break;

                case FieldType.CheckBox:
                    RenderCheckBox(formField, level);
                    break;

                case FieldType.FileUpload:
                    RenderFileUpload(formField, level, pageId, listId, out isRequired);
                    break;

                case FieldType.Rating:
                    RenderRating(formField, level, pageId, listId, out isRequired);
                    break;
                case FieldType.ContentPicker:
                    RenderContentPicker(formField, level, pageId, listId, out isRequired);
                    break;
            }
            return controlId;
        }

        #region common methods used to bind dropdownlist, checkboxlist,radiobuttonlist and Textbox

        /// <summary>
        /// Returns empty unless overridden. SetTextBoxValue then writes an empty string, and
        /// SetCheckBoxValue's bool.TryParse fails, so the box stays unchecked.
        /// </summary>
        protected virtual string GetUserFieldValue(VerticalPlatform.Core.Data.Entities.Field field, bool isAddIdAsValue)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sets the label attributes.
        /// </summary>
        /// <param name="labelId">The label id.</param>
        /// <param name="controlId">The control id.</param>
        private void SetLabelAttributes(string labelId, string controlId, bool isRequired)
        {
            // Finds the literal by the ID that RenderLabel gave it. If nothing is found, or the
            // control is not a LiteralControl, the label is left unchanged.
            LiteralControl lblLabel = FormPlaceholder.FindControl(labelId) as LiteralControl;
            if (lblLabel != null)
            {
                string labelHtml = lblLabel.Text;

                if (!string.IsNullOrEmpty(controlId))
                {
                    // Every "<label" in the literal gains the attribute. For example, <label
                    // id="p_0_1_0" ...> becomes <label for="ctl_x"  id="p_0_1_0" ...>.
                    labelHtml = labelHtml.Replace("<label", "<label for=\"" + controlId + "\" ");
                }

                if (isRequired)
                {
                    // The asterisk goes inside the label, just before its closing tag.
                    labelHtml = labelHtml.Replace("</label>", " <strong>*</strong></label>");
                }

                lblLabel.Text = labelHtml;
            }
        }

        /// <summary>
        /// The same id is used as the server ID of the literal and as the HTML id of the label, so
        /// SetLabelAttributes can find it later. For example, parentId "p_0_1" at index 0 gives
        /// "p_0_1_0". FieldText is inserted without encoding.
        /// </summary>
        private string RenderLabel(Field formField, int elementIndex, string parentId)
        {
            string cssClass = "description";

            if (!string.IsNullOrEmpty(formField.CssClass))
            {
                cssClass = cssClass + " " + formField.CssClass;
            }

            StringBuilder html = new StringBuilder();
            string id = parentId + "_" + elementIndex.ToString();

            html.Append("<label id=\"" + id + "\"" + " class=\"" + cssClass + "\">");
            html.Append(formField.FieldText);
            html.Append("</label>");

            LiteralControl literalControl = new LiteralControl();
            literalControl.ID = id;
            literalControl.Text = html.ToString();
            FormPlaceholder.Controls.Add(literalControl);

            return id;
        }

        /// <summary>
        /// Sets the checkbox control value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="control">The checkbox control.</param>
        protected virtual void SetCheckBoxValue(VerticalPlatform.Core.Data.Entities.Field field, CheckBox control)
        {
            // Only custom fields (no predefined id) whose content type is Users are prefilled.
            // Predefined fields and lead fields keep their default state.
            if (field.FieldContentType.HasValue)
            {
                if (!field.PredefinedFieldId.HasValue)
                {
                    if (field.FieldContentType.Value == ContentType.Users)
                    {
                        bool checkBoxValue = false;

                        if (bool.TryParse(GetUserFieldValue(field, false), out checkBoxValue))
                        {
                            control.Checked = checkBoxValue;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Adds no validators and reports no required flag, since ValidateAndReadCheckBoxData
        /// always accepts a present box. The "ctl_{fieldId}" id is the one the read pass looks up.
        /// </summary>
        private string RenderCheckBox(Field formField, int level)
        {
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);

            string controlId = string.Empty;

            if (field != null)
            {
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                CheckBox control = new CheckBox();
                control.ID = "ctl_" + field.Id.ToString();

                SetCheckBoxValue(field, control);

                if (!string.IsNullOrEmpty(formField.CssClass))
                {
                    control.CssClass = formField.CssClass;
                }

                FormPlaceholder.Controls.Add(control);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                // Attributes can still be set after the control is in the tree, because they are
                // written out only at render time.
                SetControlFeildDataAttribute(formField, control);

                // ClientID is read only after the control has been added to FormPlaceholder, so it
                // includes any naming container prefix. That is the id the client scripts and
                // labels need.
                controlId = control.ClientID;
            }

            return controlId;
        }

        /// <summary>
        /// Renders the text box.
        /// </summary>
        /// <param name="formField">The form field.</param>
        /// <returns></returns>
        private string RenderTextBox(Field formField, int level, string pageId, string listId, out bool isRequired)
        {
            // Stays false when the field entity is missing, so a stale label is not marked
            // required.
            isRequired = false;
            string controlId = string.Empty;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);

            if (field != null)
            {
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }
                isRequired = formField.IsRequired;
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                TextBox control = new TextBox();
                control.ID = "ctl_" + field.Id.ToString();

                // The value is prefilled before the CSS class and placeholder are applied. For the
                // password ids it is then cleared below, so a posted or stored password is never
                // written back into the box.
                SetTextBoxValue(field, control);

                if (!string.IsNullOrEmpty(formField.CssClass))
                {
                    control.CssClass = formField.CssClass;
                }

                if (!string.IsNullOrEmpty(formField.PlaceHolder))
                {
                    control.Attributes["placeholder"] = formField.PlaceHolder;
                }

                FormPlaceholder.Controls.Add(control);

                // Predefined id 13 goes through the AddEmailValidation hook, and ids 18 and 20
                // become password boxes whose ids the confirm check needs. SetReviewAuthorData is
                // called for every predefined text box, including those three.
                if (field.PredefinedFieldId.HasValue)
                {
                    if (field.PredefinedFieldId.Value == 13)
                    {
                        AddEmailValidation(control, listId);
                    }
                    else if (field.PredefinedFieldId.Value == 18)
                    {
                        control.TextMode = TextBoxMode.Password;
                        control.Text = string.Empty;
                        // Read after Controls.Add, so the stored id matches the id that appears in
                        // the page.
                        _passwordTextBoxId = control.ClientID;
                        _passwordListId = listId;
                    }
                    else if (field.PredefinedFieldId.Value == 20)
                    {
                        control.TextMode = TextBoxMode.Password;
                        control.Text = string.Empty;
                        _confirmPasswordTextBoxId = control.ClientID;
                        _confirmPasswordListId = listId;
                    }

                    SetReviewAuthorData(control, field);
                }
                // Validators are queued while the wrapper div is still open. The order does not
                // affect output, because they only add script.
                AddValidators(field, control.ClientID, listId, pageId, formField);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                SetControlFeildDataAttribute(formField, control);
                controlId = control.ClientID;
            }
            return controlId;
        }

        /// <summary>
        /// Same flow as RenderTextBox, but multi-line. It has no predefined-id handling and does
        /// not call SetReviewAuthorData.
        /// </summary>
        private string RenderTextArea(Field formField, int level, string pageId, string listId, out bool isRequird)
        {
            isRequird = false;
            string controlId = string.Empty;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);
            if (field != null)
            {
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }

                isRequird = formField.IsRequired;
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                TextBox control = new TextBox();
                control.ID = "ctl_" + field.Id.ToString();
                control.TextMode = TextBoxMode.MultiLine;

                SetTextBoxValue(field, control);

                if (!string.IsNullOrEmpty(formField.PlaceHolder))
                {
                    control.Attributes["placeholder"] = formField.PlaceHolder;
                }

                if (!string.IsNullOrEmpty(formField.CssClass))
                {
                    control.CssClass = formField.CssClass;
                }

                FormPlaceholder.Controls.Add(control);

                AddValidators(field, control.ClientID, listId, pageId, formField);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                SetControlFeildDataAttribute(formField, control);
                controlId = control.ClientID;
            }
            return controlId;
        }

        /// <summary>
        /// Sets the textbox control value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="txtControl">The TXT control.</param>
        protected virtual void SetTextBoxValue(VerticalPlatform.Core.Data.Entities.Field field, TextBox txtControl)
        {
            // The same prefill rule as SetCheckBoxValue: only custom Users fields read a value
            // through GetUserFieldValue.
            if (field.FieldContentType.HasValue)
            {
                if (!field.PredefinedFieldId.HasValue)
                {
                    if (field.FieldContentType.Value == ContentType.Users)
                    {
                        txtControl.Text = GetUserFieldValue(field, false);
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the options over formField.Columns column divs. Each option is its own CheckBox
        /// with id "ctl_{fieldId}_{optionId}", which ValidateAndReadCheckBoxListData later looks up
        /// option by option.
        /// </summary>
        private void RenderCheckBoxList(Field formField, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);
            if (field != null)
            {
                isRequired = formField.IsRequired;
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }
                // The class uses the number itself, so two columns give "2Column module". The
                // radio button list uses "twoColumn" instead.
                if (formField.Columns > 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div" +
                        " class=\"" + formField.Columns.ToString() + "Column module\">"));
                }

                FieldOptionCollection fieldOptions = _fieldService.GetFieldOptions(formField.Id);

                Collection<CheckBox> chkControlCollection = new Collection<CheckBox>();

                // This value is really the number of options per column, rounded up. For example,
                // 7 options in 3 columns gives 3, so the columns hold options 1–3, 4–6 and 7. With
                // options present and Columns at 0, the division gives infinity and
                // Convert.ToInt32 throws OverflowException.
                int columnsCount = fieldOptions.Count == 0 ? 0 : Convert.ToInt32(Math.Ceiling((double)fieldOptions.Count / (double)formField.Columns));

                List<List<FieldOption>> fieldOptionColumns = new List<List<FieldOption>>();

                for (int i = 0; i < formField.Columns; i++)
                {
                    // Skip and Take clamp at the end, so trailing columns may be short or empty
                    // but never fail.
                    fieldOptionColumns.Add(fieldOptions.Skip(i * columnsCount).Take(columnsCount).ToList<FieldOption>());
                }

                int columnIndex = 1;

                fieldOptionColumns.ForEach(columnFieldOptions =>
                {
                    if (formField.Columns > 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"column" + columnIndex.ToString() + "\">"));
                    }

                    columnFieldOptions.ForEach(fieldOption =>
                    {

                        CheckBox control = new CheckBox();

                        control.ID = "ctl_" + field.Id.ToString() + "_" + fieldOption.Id.ToString();
                        control.Text = fieldOption.FieldOptionValue;
                        // The option id goes into the input's value attribute, and the field-level
                        // name is shared by all of the field's boxes.
                        control.InputAttributes.Add("value", fieldOption.Id.ToString(CultureInfo.InvariantCulture));
                        control.InputAttributes.Add("name", "ctl_" + field.Id.ToString());
                        control.InputAttributes.Add("class", "checkbox");
                        control.LabelAttributes.Add("class", "choice");

                        SetControlFeildDataAttribute(formField, control);
                        chkControlCollection.Add(control);
                        FormPlaceholder.Controls.Add(control);
                    });

                    if (formField.Columns > 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                    }

                    // The lambda captures this counter, so each column's div gets column1,
                    // column2, and so on in order.
                    columnIndex++;
                });

                // Called only after every option's control exists, so an override can set Checked
                // on any of them by position or id.
                SetCheckBoxListStatuses(field, fieldOptions, chkControlCollection);

                // An empty target id is passed because the list has no single control.
                // AddValidators queues only a required check for list types.
                AddValidators(field, string.Empty, listId, pageId, formField);

                if (formField.Columns > 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
            }
        }

        protected virtual void SetCheckBoxListStatuses(VerticalPlatform.Core.Data.Entities.Field field, FieldOptionCollection fieldOptions, Collection<CheckBox> controlCollection)
        {

        }

        /// <summary>
        /// Unlike the check box list, the outer twoColumn wrapper is added only when Columns is
        /// exactly 2. Column divs are added for any count above 1.
        /// </summary>
        private void RenderRadioButtonList(Field formField, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);
            if (field != null)
            {
                isRequired = formField.IsRequired;
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }

                if (formField.Columns == 2)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div" +
                        " class=\"twoColumn module\">"));
                }

                FieldOptionCollection fieldOptions = _fieldService.GetFieldOptions(formField.Id);

                Collection<RadioButton> fieldOptionCollection = new Collection<RadioButton>();

                // Options are split across the columns in order, earlier columns taking the
                // larger share.
                for (int columnIndex = 1; columnIndex <= formField.Columns; columnIndex++)
                {
                    if (formField.Columns > 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"column" + columnIndex.ToString() + "\">"));
                    }

                    // Indexes are 1-based. With a single column, options 1 through Count are all
                    // rendered.
                    int startIndex = 1;
                    int count = fieldOptions.Count;

                    if (formField.Columns > 1)
                    {
                        // For example, 5 options in two columns give 3 in column 1 and 2 in
                        // column 2.
                        int perColumn = (fieldOptions.Count + formField.Columns - 1) / formField.Columns;
                        startIndex = ((columnIndex - 1) * perColumn) + 1;
                        // count here is the last index to include, not a count. For example, 2
                        // options in 3 columns gives a perColumn of 1, so column 3 starts at 3 and
                        // ends at 2, and its div is empty.
                        count = Math.Min(columnIndex * perColumn, fieldOptions.Count);
                    }

                    for (int i = startIndex; i <= count; i++)
                    {
                        RadioButton control = new RadioButton();
                        control.Text = fieldOptions[i - 1].FieldOptionValue;
                        control.ID = "ctl_" + field.Id.ToString() + "_" + fieldOptions[i - 1].Id.ToString();
                        // One group name per field, so the browser allows a single choice per
                        // field across all column divs.
                        control.GroupName = "rdbGrp" + field.Id.ToString(CultureInfo.InvariantCulture);
                        control.LabelAttributes.Add("class", "choice");

                        SetControlFeildDataAttribute(formField, control);

                        fieldOptionCollection.Add(control);
                        FormPlaceholder.Controls.Add(control);
                    }

                    if (formField.Columns > 1)
                    {
                        FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                    }
                }

                // Like the check box list hook, this runs once all radio buttons exist.
                SetRadioButtonListStatus(field, fieldOptions, fieldOptionCollection);

                AddValidators(field, string.Empty, listId, pageId, formField);

                if (formField.Columns == 2)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
            }
        }

        protected virtual void SetRadioButtonListStatus(VerticalPlatform.Core.Data.Entities.Field field, FieldOptionCollection fieldOptions, Collection<RadioButton> controlCollection)
        {

        }

        private string RenderDatePicker(Field formField, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            string controlId = string.Empty;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);
            if (field != null)
            {
                isRequired = formField.IsRequired;
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                TextBox control = new TextBox();
                control.ID = "ctl_" + field.Id.ToString();

                SetTextBoxValue(field, control);

                // The field data attribute is set before the box is added to the tree. This works
                // because attributes are written only at render time.
                SetControlFeildDataAttribute(formField, control);

                if (!string.IsNullOrEmpty(formField.CssClass))
                {
                    control.CssClass = formField.CssClass;
                }

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }
                FormPlaceholder.Controls.Add(control);

                // The max-length setting is used here as the number of past years the picker
                // offers. If it is not numeric, int.TryParse sets it to 0. For example, in year Y
                // a setting of "50" gives the range Y-50 to Y+1, a blank setting gives Y-10 to
                // Y+1, and "abc" gives Y to Y+1.
                int maxLength = 10;

                if (!string.IsNullOrEmpty(formField.MaxLength))
                {
                    int.TryParse(formField.MaxLength, out maxLength);
                }


                int maxYear = DateTime.Today.Year + 1;
                int minYear = DateTime.Today.Year - maxLength;
                // Registered as startup script because the client picker needs the rendered
                // element, which exists only after the document has loaded.
                _startupScripts.Append("VP.Forms.BaseForm.RegisterDatePicker('" + control.ClientID + "'," + minYear.ToString() + "," + maxYear.ToString() + ");");

                AddValidators(field, control.ClientID, listId, pageId, formField);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
                controlId = control.ClientID;
            }
            return controlId;
        }

        /// <summary>
        /// Empty unless overridden. RenderTextBox calls it only for predefined id 13.
        /// </summary>
        protected virtual void AddEmailValidation(TextBox txtControl, string listId)
        {
        }

        /// <summary>
        /// Renders the drop down list.
        /// </summary>
        /// <param name="formField">The form field.</param>
        /// <returns></returns>
        private string RenderDropDownList(Field formField, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            string controlId = string.Empty;
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);
            if (field != null)
            {
                isRequired = formField.IsRequired;
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }

                DropDownList control = new DropDownList();
                _formFieldCollection.Add(formField);
                _fieldCollection.Add(field);

                control.ID = "ctl_" + field.Id.ToString();
                if (!string.IsNullOrEmpty(formField.CssClass))
                {
                    control.CssClass = formField.CssClass;
                }

                // Keeps the prompt item added below in first place when DataBind appends the bound
                // options.
                control.AppendDataBoundItems = true;

                string placeHolder = formField.PlaceHolder;

                if (string.IsNullOrEmpty(placeHolder))
                {
                    // The prompt item has an empty value, so the required check on SelectedValue
                    // fails while it is still selected.
                    control.Items.Add(new ListItem("Select", string.Empty));
                }
                else
                {
                    control.Items.Add(new ListItem(placeHolder, string.Empty));
                }

                // Custom fields bind their own options. Predefined id 8 binds countries and id 1
                // binds salutations, and any other predefined id shows only the prompt item.
                if (!field.PredefinedFieldId.HasValue)
                {
                    BindCustomFieldsToDropDownList(control, formField, field);
                }
                else
                {
                    if (field.PredefinedFieldId.Value == 8)
                    {
                        BindCountriesToDropDownList(formField, control);
                    }
                    else if (field.PredefinedFieldId.Value == 1)
                    {
                        BindSalutationsToDropDownList(control);
                    }

                    SetReviewAuthorData(control, field);

                }
                FormPlaceholder.Controls.Add(control);

                // An item whose text, trimmed and lower-cased, is "other" adds a companion text
                // box with id "ctl_txt_{fieldId}". The review, lead and user read paths look up
                // that id to take the typed value.
                if (control.Items.Cast<ListItem>().Where(li => li.Text.ToLower().Trim() == "other").Any())
                {
                    TextBox otherTextBox = new TextBox();
                    otherTextBox.ID = "ctl_txt_" + field.Id.ToString();
                    if (!string.IsNullOrEmpty(formField.CssClass))
                    {
                        otherTextBox.CssClass = formField.CssClass;
                    }
                    SetControlFeildDataAttribute(formField, otherTextBox, true);
                    FormPlaceholder.Controls.Add(otherTextBox);
                    // The first call sets the initial visibility. The change handler repeats it
                    // each time the selection changes.
                    _startupScripts.Append("VP.Forms.BaseForm.ShowHideOtherOptionCompliment('" + control.ClientID + "','" + otherTextBox.ClientID + "');");
                    _startupScripts.Append("$('#" + control.ClientID + "').change(function() {VP.Forms.BaseForm.ShowHideOtherOptionCompliment('" + control.ClientID + "','" + otherTextBox.ClientID + "');});");
                }

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }

                // Validators and the data attribute are added after the wrapper div closes.
                // Neither affects markup position.
                AddValidators(field, control.ClientID, listId, pageId, formField);
                SetControlFeildDataAttribute(formField, control);
                controlId = control.ClientID;
            }
            return controlId;
        }

        private void SetControlFeildDataAttribute(Field formField, WebControl ddlControl, bool isDynamic = false)
        {
            // Serialises the UI field definition into the attribute. The isDynamic flag is true
            // only for the "other" companion text box.
            ddlControl.Attributes.Add("data-formfeild", formField.ToJson(isDynamic));
        }

        private void BindCustomFieldsToDropDownList(DropDownList ddlControl, Field formField, VerticalPlatform.Core.Data.Entities.Field field)
        {
            // Options are looked up by the UI field id, which is the same id used to load the
            // entity. DataTextField and DataValueField make each item show the option text and
            // post the option id.
            FieldOptionCollection fieldOptions = _fieldService.GetFieldOptions(formField.Id);
            ddlControl.DataTextField = "FieldOptionValue";
            ddlControl.DataValueField = "Id";
            ddlControl.DataSource = fieldOptions;
            ddlControl.DataBind();

            // Called after DataBind so the hook can select among the bound items.
            SetDropDownListValue(field, ddlControl);
        }

        protected virtual void SetDropDownListValue(VerticalPlatform.Core.Data.Entities.Field field, DropDownList control)
        {

        }

        private void BindCountriesToDropDownList(VerticalPlatform.UI.Forms.Core.FormElement element, DropDownList ddlControl)
        {
            CountryCollection coll = null;
            if (element.Settings != null)
            {
                string regionKey = "region";
                // The setting name is matched case-insensitively against "region". For example, a
                // setting Region = "3" loads the countries for region 3, while a value that is not
                // a number falls through to the enabled-country list.
                FormElementSetting relatedField = element.Settings.FirstOrDefault(s => s.Name.ToLower(CultureInfo.InvariantCulture) == regionKey);
                if (relatedField != null)
                {
                    int regionId = 0;
                    if (int.TryParse(relatedField.Value, out regionId))
                    {
                        coll = ServiceFactory.CreateService<UserService>().GetCountries(regionId);
                    }
                }
            }

            // Also covers a missing setting list, a missing region setting, or a region lookup
            // that returned null.
            if (coll == null)
            {
                coll = _userService.GetEnabledCountries();
            }

            ddlControl.DataTextField = "Name";
            ddlControl.DataValueField = "Id";
            ddlControl.DataSource = coll;
            ddlControl.DataBind();
        }

        private void BindSalutationsToDropDownList(DropDownList ddlControl)
        {
            // Items post the salutation id, which PopulateSalutation later parses with int.Parse.
            SalutationCollection salutations = _userService.GetSalutations();
            ddlControl.DataTextField = "Text";
            ddlControl.DataValueField = "Id";
            ddlControl.DataSource = salutations;
            ddlControl.DataBind();
        }


        /// <summary>
        /// Renders the description.
        /// </summary>
        /// <param name="formField">The form field.</param>
        private void RenderDescription(Field formField)
        {
            // FieldText is inserted without encoding, as a helper paragraph.
            FormPlaceholder.Controls.Add(new LiteralControl("<p class=\"helper\">" + formField.FieldText + "</p>"));
        }

        /// <summary>
        /// Empty unless overridden. It renders nothing and reports the field as not required.
        /// </summary>
        protected virtual void RenderPlaceholder(Field formField, string listId, string parentId, out bool isRequired)
        {
            isRequired = false;
        }

        private void RenderHtml(Field formField)
        {
            // FieldText is emitted as raw markup, with newlines removed.
            FormPlaceholder.Controls.Add(new LiteralControl(formField.FieldText.Replace("\n", string.Empty)));
        }

        /// <summary>
        /// Renders the break.
        /// </summary>
        /// <param name="formField">The form field.</param>
        private void RenderBreak(Field formField)
        {
            // Always emits an li, whatever the nesting level it is reached from. The title and
            // text parts are each optional.
            FormPlaceholder.Controls.Add(new LiteralControl("<li class=\"sectionBreak module\">"));

            if (!string.IsNullOrEmpty(formField.FieldTitle))
            {
                FormPlaceholder.Controls.Add(new LiteralControl("<h3>" + formField.FieldTitle + "</h3>"));
            }

            if (!string.IsNullOrEmpty(formField.FieldText))
            {
                FormPlaceholder.Controls.Add(new LiteralControl("<p>"));
                FormPlaceholder.Controls.Add(new LiteralControl(formField.FieldText));
                FormPlaceholder.Controls.Add(new LiteralControl("</p>"));
            }

            FormPlaceholder.Controls.Add(new LiteralControl("</li>"));
        }

        private void RenderButton(Field formField, int level, string pageId, string parentId)
        {
            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(formField.Id);

            if (field != null)
            {
                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                }

                // Reads PredefinedFieldId.Value, so a button field without a predefined id throws
                // InvalidOperationException. Id 10 becomes a plain HTML back button with no server
                // control, and its label comes from the UI field rather than the entity.
                if (field.PredefinedFieldId.Value == 10)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl(string.Format("<input type=\"button\" value=\"{0}\" {1} onclick=\"window.location.href='javascript:history.back()'\" /> ", formField.FieldText, !string.IsNullOrEmpty(formField.CssClass) ? string.Format("class=\"{0}\"", formField.CssClass) : string.Empty)));
                }
                else
                {
                    Button control = new Button();
                    control.Text = field.FieldText;

                    if (!string.IsNullOrEmpty(formField.CssClass))
                    {
                        control.CssClass = formField.CssClass;
                    }

                    // The id includes the parent and page ids so that buttons sharing a field id
                    // on different pages or panels stay distinct.
                    control.ID = "btn_" + parentId + "_" + pageId + "_" + field.Id.ToString();

                    if (field.PredefinedFieldId.Value == 9)
                    {
                        // The handler is attached while the controls are being built. Dynamic
                        // controls raise Click only if this render runs again on postback with the
                        // same ids.
                        control.Click += new EventHandler(btnSubmit_Click);
                        FormPlaceholder.Controls.Add(control);
                        // The server post goes ahead only when the client Validate call returns
                        // true for this page, because a false return from onclick cancels the
                        // submit.
                        control.Attributes.Add("onclick", "return VP.Forms.BaseForm.Validate(false,'" + pageId + "')");
                        // The class is appended with a leading space, so a button with no CSS
                        // class ends up with " lead-server-submit".
                        control.CssClass += " lead-server-submit";
                    }
                    else if (field.PredefinedFieldId.Value == 17)
                    {
                        control.Click += new EventHandler(btnLeadSubmit_Click);
                        FormPlaceholder.Controls.Add(control);
                        SetLeadSubmitButtonClientEvents(control, pageId);
                        control.CssClass += " lead-server-submit";
                    }
                    else if (field.PredefinedFieldId.Value == 11)
                    {
                        // With client paging, the button only switches pages in script. With
                        // server paging it first validates the page and then posts back to
                        // btnNext_Click.
                        if (IsClientSidePaging)
                        {
                            control.Attributes.Add("onclick", "return VP.Forms.BaseForm.Next('" + pageId + "')");
                        }
                        else
                        {
                            control.Click += new EventHandler(btnNext_Click);
                            control.Attributes.Add("onclick", "return VP.Forms.BaseForm.Validate(false,'" + pageId + "')");
                        }

                        FormPlaceholder.Controls.Add(control);
                    }
                    else if (field.PredefinedFieldId.Value == 12)
                    {
                        if (IsClientSidePaging)
                        {
                            control.Attributes.Add("onclick", "return VP.Forms.BaseForm.Prev('" + pageId + "')");
                        }
                        else
                        {
                            // Going back on the server attaches no client validation, so the
                            // previous page opens even when the current one is invalid.
                            control.Click += new EventHandler(btnPrevious_Click);
                        }

                        FormPlaceholder.Controls.Add(control);
                    }
                }

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
            }
        }

        /// <summary>
        /// Empty unless overridden, so by default the lead submit button has no client-side
        /// validation attached.
        /// </summary>
        protected virtual void SetLeadSubmitButtonClientEvents(Button control, string pageId)
        {

        }

        /// <summary>
        /// Adds the validators.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="targetControlId">The target control id.</param>
        /// <param name="listId">The ul list id.</param>
        private void AddValidators(VerticalPlatform.Core.Data.Entities.Field field, string targetControlId, string listId, string pageId, VerticalPlatform.UI.Forms.Core.Field formField)
        {
            // Kept as the JavaScript literals "true" or "false", because they are joined directly
            // into the generated call.
            string isRequired = "false";
            if (formField.IsRequired)
            {
                isRequired = "true";
            }

            string isRegularExpression = "false";
            if (!string.IsNullOrEmpty(formField.RegularExpression))
            {
                isRegularExpression = "true";
            }

            // Switches on the stored entity's field type, not the UI field's type.
            switch (field.FieldType)
            {
                case FieldType.CheckBoxList:
                case FieldType.RadioButtonList:
                case FieldType.DropDownList:
                    // List-type fields get only a required check. Any regular expression on them
                    // is ignored.
                    if (isRequired == "true")
                    {
                        // The message is encoded for use inside a single-quoted JS string.
                        _clientScripts.Append("isValid = VP.Forms.BaseForm.ValidateField(" + ((int)(field.FieldType)).ToString() + ",'" + targetControlId + "','" + listId
                                    + "'," + isRequired + ",'" + HttpUtility.JavaScriptStringEncode(formField.RequiredErrorMessage) + "',false,'','','" + pageId + "') && isValid;");
                    }

                    break;

                case FieldType.TextBox:
                case FieldType.TextArea:
                case FieldType.DateTime:
                case FieldType.FileUpload:
                case FieldType.Rating:
                case FieldType.ContentPicker:
                    if (isRequired == "true" && isRegularExpression == "true")
                    {
                        // Backslashes in the pattern are doubled so that the JavaScript string
                        // literal yields the original. For example, \d+ is written as \\d+.
                        _clientScripts.Append("isValid = VP.Forms.BaseForm.ValidateField(" + ((int)(field.FieldType)).ToString() + ",'" + targetControlId + "','" + listId
                                    + "'," + isRequired + ",'" + HttpUtility.JavaScriptStringEncode(formField.RequiredErrorMessage) + "'," + isRegularExpression + ",'" + formField.RegularExpression.Replace(@"\", @"\\") + "','" + HttpUtility.JavaScriptStringEncode(formField.RegularExpressionMessage) + "','" + pageId + "') && isValid;");
                    }
                    else if (isRequired == "true")
                    {
                        _clientScripts.Append("isValid = VP.Forms.BaseForm.ValidateField(" + ((int)(field.FieldType)).ToString() + ",'" + targetControlId + "','" + listId
                                    + "'," + isRequired + ",'" + HttpUtility.JavaScriptStringEncode(formField.RequiredErrorMessage) + "',false,'','','" + pageId + "') && isValid;");
                    }
                    else if (isRegularExpression == "true")
                    {
                        _clientScripts.Append("isValid = VP.Forms.BaseForm.ValidateField(" + ((int)(field.FieldType)).ToString() + ",'" + targetControlId + "','" + listId
                                    + "',false,''," + isRegularExpression + ",'" + formField.RegularExpression.Replace(@"\", @"\\") + "','" + HttpUtility.JavaScriptStringEncode(formField.RegularExpressionMessage) + "','" + pageId + "') && isValid;");
                    }

                    // Only text boxes get a length check. The value is parsed with int.Parse, so a
                    // MaxLength that is not a number throws FormatException while rendering. For
                    // example, "50" produces ValidateMaxLength('id','li','',50).
                    if (field.FieldType == FieldType.TextBox
                        && !string.IsNullOrEmpty(formField.MaxLength))
                    {
                        // Each call comes before "&& isValid", so every validator still runs and
                        // shows its message after an earlier one has failed.
                        string script = "isValid = VP.Forms.BaseForm.ValidateMaxLength('" + targetControlId + "','" + listId
                                    + "','',"
                                    + int.Parse(formField.MaxLength, CultureInfo.InvariantCulture) + ") && isValid;";

                        _clientScripts.Append(script);
                    }

                    break;

                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Handles the Click event of the btnPrevious control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnPrevious_Click(object sender, EventArgs e)
        {
            // Each server click handler only forwards to a virtual hook, so the real page
            // navigation or submission comes from an override.
            ShowPreviousPage();
        }

        /// <summary>
        /// Handles the Click event of the btnNext control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnNext_Click(object sender, EventArgs e)
        {
            ShowNextPage();
        }

        /// <summary>
        /// Handles the Click event of the btnSubmit control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void btnSubmit_Click(object sender, EventArgs e)
        {
            Submit();
        }

        private void btnLeadSubmit_Click(object sender, EventArgs e)
        {
            SubmitLead();
        }

        protected virtual void ShowNextPage()
        {

        }

        protected virtual void ShowPreviousPage()
        {

        }

        protected virtual void Submit()
        {

        }

        protected virtual void SubmitLead()
        {

        }

        #region data read methods

        /// <summary>
        /// Empty values pass, so this check never enforces presence. IsMatch succeeds on a match
        /// anywhere unless the pattern is anchored: "\d" accepts "a1". An invalid pattern throws
        /// ArgumentException.
        /// </summary>
        private static bool ValidateRegularExpressionField(VerticalPlatform.UI.Forms.Core.Field formField, string controlValue)
        {
            bool isValid = true;
            if (!string.IsNullOrEmpty(controlValue) && !string.IsNullOrEmpty(formField.RegularExpression))
            {
                Regex rg = new Regex(formField.RegularExpression);
                isValid = rg.IsMatch(controlValue);
            }
            return isValid;
        }

        private static bool ValidateRequiredField(VerticalPlatform.UI.Forms.Core.Field formField, string contrlValue)
        {
            bool isValid = true;
            // Only null or empty counts as missing. For text boxes a value of only spaces passes,
            // because the value is not trimmed before this check, unlike content picker and rating
            // values.
            if (formField.IsRequired && string.IsNullOrEmpty(contrlValue))
            {
                isValid = false;
            }
            return isValid;
        }

        private bool ValidateAndReadTextData(TextBox control, int fieldIndex)
        {
            bool isValid = false;
            if (control != null)//Control is hidden
            {
                string controlValue = control.Text;
                // The value is stored only after both checks pass, so a failing field adds nothing
                // to the profile or field collections.
                if (ValidateRequiredField(_formFieldCollection[fieldIndex], controlValue)
                    && ValidateRegularExpressionField(_formFieldCollection[fieldIndex], controlValue))
                {
                    isValid = true;
                    ReadPostBackData(_fieldCollection[fieldIndex], controlValue);
                }
            }
            return isValid;
        }

        private bool ValidateAndReadDropDownListData(DropDownList control, int fieldIndex)
        {
            bool isValid = false;
            // A missing control returns false, and ValidateAndReadPostBackData then stops at this
            // field.
            if (control != null)
            {
                string controlValue = control.SelectedValue;
                // Drop-down lists are checked only for presence. The prompt item's empty value
                // fails a required field.
                if (ValidateRequiredField(_formFieldCollection[fieldIndex], controlValue))
                {
                    isValid = true;
                    ReadPostBackData(_fieldCollection[fieldIndex], controlValue);
                }
            }
            return isValid;
        }

        private bool ValidateAndReadRadioButtonListData(int fieldIndex)
        {
            bool isValid = false;
            // The options are loaded again from the service, and each radio button is looked up by
            // the same "ctl_{fieldId}_{optionId}" id used when rendering.
            FieldOptionCollection fieldOptions = _fieldService.GetFieldOptions(_fieldCollection[fieldIndex].Id);
            foreach (VerticalPlatform.Core.Data.Entities.FieldOption fieldOption in fieldOptions)
            {
                RadioButton control = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString(CultureInfo.InvariantCulture) + "_" + fieldOption.Id.ToString(CultureInfo.InvariantCulture)) as RadioButton;

                if (control != null)
                {
                    // Only the first checked option is read. Radio buttons share a group, so
                    // normally at most one is checked.
                    if (control.Checked) //Get the radio button selection
                    {
                        isValid = true;
                        ReadPostBackData(_fieldCollection[fieldIndex], fieldOption.Id.ToString(CultureInfo.InvariantCulture));
                        break;
                    }
                }
            }

            // An optional list is valid even when nothing is checked. In that case nothing is read
            // for it.
            if (!_formFieldCollection[fieldIndex].IsRequired)
            {
                isValid = true;
            }

            return isValid;
        }

        private bool ValidateAndReadCheckBoxData(CheckBox control, int fieldIndex)
        {
            if (control != null)
            {
                // bool.ToString gives "True" or "False", which GetBoolean and the lead and user
                // text paths store as they are.
                string controlValue = control.Checked.ToString();
                ReadPostBackData(_fieldCollection[fieldIndex], controlValue);
                return true;
            }
            return false;
        }

        private bool ValidateAndReadCheckBoxListData(int fieldIndex)
        {
            bool isValid = false;
            FieldOptionCollection fieldOptions = _fieldService.GetFieldOptions(_fieldCollection[fieldIndex].Id);
            StringBuilder selectedFieldOptionIds = new StringBuilder();
            for (int optionIndex = 0; optionIndex < fieldOptions.Count; optionIndex++)
            {
                CheckBox control = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString() + "_" + fieldOptions[optionIndex].Id.ToString()) as CheckBox;
                if (control != null)
                {
                    if (control.Checked)
                    {
                        // Builds a comma list of checked option ids. For example, with options 4
                        // and 9 checked the value is "4,9", which ReadLeadFieldOptions and
                        // ReadUserFieldOptions split back into ids.
                        if (!string.IsNullOrEmpty(selectedFieldOptionIds.ToString()))
                        {
                            selectedFieldOptionIds.Append(",");
                        }
                        selectedFieldOptionIds.Append(fieldOptions[optionIndex].Id.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }

            // No boxes checked gives an empty string, so a required list fails.
            if (ValidateRequiredField(_formFieldCollection[fieldIndex], selectedFieldOptionIds.ToString()))
            {
                isValid = true;
                ReadPostBackData(_fieldCollection[fieldIndex], selectedFieldOptionIds.ToString());
            }
            return isValid;
        }

        private bool ValidateAndReadFormFieldData(int fieldIndex)
        {
            bool isValid = false;
            // Dispatches on the UI field's type. Every type the renderers add to the collections
            // has a case here.
            switch (_formFieldCollection[fieldIndex].FieldType)
            {
                case FieldType.TextBox:
                case FieldType.TextArea:
                case FieldType.DateTime:
                    TextBox txtControl = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString()) as TextBox;
                    isValid = ValidateAndReadTextData(txtControl, fieldIndex);
                    break;

                case FieldType.CheckBox:
                    CheckBox chkControl = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString()) as CheckBox;
                    isValid = ValidateAndReadCheckBoxData(chkControl, fieldIndex);
                    break;

                case FieldType.DropDownList:
                    DropDownList ddlControl = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString()) as DropDownList;
                    isValid = ValidateAndReadDropDownListData(ddlControl, fieldIndex);
                    break;

                case FieldType.RadioButtonList:
                    isValid = ValidateAndReadRadioButtonListData(fieldIndex);
                    break;

                case FieldType.CheckBoxList:
                    isValid = ValidateAndReadCheckBoxListData(fieldIndex);
                    break;
                case FieldType.ContentPicker:
                    // Content pickers are read from both the text box and the hidden field that
                    // the client plugin fills. Ratings use only their hidden field.
                    TextBox textControl = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString()) as TextBox;
                    HiddenField hiddenField = FindControl("hdn_" + _fieldCollection[fieldIndex].Id.ToString()) as HiddenField;
                    isValid = ValidateAndReadContentPickerData(textControl, hiddenField, fieldIndex);
                    break;
                case FieldType.Rating:
                    hiddenField = FindControl("hdn_" + _fieldCollection[fieldIndex].Id.ToString()) as HiddenField;
                    isValid = ValidateAndReadRatingData(hiddenField, fieldIndex);
                    break;
                case FieldType.FileUpload:
                    FileUpload fileUpload = FindControl("ctl_" + _fieldCollection[fieldIndex].Id.ToString()) as FileUpload;
                    isValid = ValidateFileUploadData(fileUpload, fieldIndex);
                    break;
            }

            return isValid;
        }

        /// <summary>
        /// Stops at the first invalid field. Fields before it have already written to the profile,
        /// field collections or formData, and fields after it are not read at all. With no rendered
        /// fields the result is true.
        /// </summary>
        protected virtual bool ValidateAndReadPostBackData()
        {
            bool isValid = true;
            if (_formFieldCollection.Count > 0)
            {
                for (int fieldIndex = 0; fieldIndex < _formFieldCollection.Count; fieldIndex++)
                {
                    if (!ValidateAndReadFormFieldData(fieldIndex))
                    {
                        isValid = false;
                        break;
                    }
                }
            }
            return isValid;
        }

        protected void ReadPostBackData(VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            // Custom fields are routed by form type and then by content type. Outside review
            // forms, a custom field whose FieldContentType is null makes .Value throw. Content
            // types other than Leads and Users are ignored.
            if (!field.PredefinedFieldId.HasValue)
            {
                if (FormType.HasValue && FormType.Value == ContentType.Reviews)
                {
                    KeyValuePair<int, FieldInfo> otherFieldInfo = ReadReviewFormData(field, controlValue);
                    // ReadReviewFormData always returns an entry, so this test only filters out a
                    // field id of 0.
                    if (otherFieldInfo.Key != 0 && otherFieldInfo.Value != null)
                    {
                        formData.Add(otherFieldInfo.Key, otherFieldInfo.Value);
                    }

                    // Custom review fields are also recorded as user fields, in addition to
                    // formData. Predefined review fields below are not.
                    ReadUserFieldData(field, controlValue);
                }
                else if (field.FieldContentType.Value == ContentType.Leads)
                {
                    ReadLeadFieldData(field, controlValue);
                }
                else if (field.FieldContentType.Value == ContentType.Users)
                {
                    ReadUserFieldData(field, controlValue);
                }
            }
            else
            {
                if (FormType.HasValue && FormType.Value == ContentType.Reviews)
                {
                    KeyValuePair<int, FieldInfo> otherFieldInfo = ReadReviewFormData(field, controlValue);
                    if (otherFieldInfo.Key != 0 && otherFieldInfo.Value != null)
                    {
                        formData.Add(otherFieldInfo.Key, otherFieldInfo.Value);
                    }
                }
                else
                {
                    // Predefined fields on forms other than reviews go into the user profile or
                    // the credential fields, never into the lead or user field collections.
                    ReadPredefinedFieldData(field, controlValue);
                }
            }
        }

        private KeyValuePair<int, FieldInfo> ReadReviewFormData(VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            string otherFieldValue = string.Empty;
            // Only drop-down lists can carry an "other" text.
            if (field.FieldType == FieldType.DropDownList)
            {
                FieldOption fieldOption = null;
                int fieldOptionId;
                if (int.TryParse(controlValue, out fieldOptionId))
                {
                    fieldOption = _fieldService.GetFieldOption(fieldOptionId);
                }
                // For example, selecting option 42 whose text is "Other" and typing "blue" gives
                // FieldText "42" and FieldValue "blue". Without typed text, FieldText is the raw
                // posted value and FieldValue is not set.
                if (fieldOption != null && fieldOption.FieldOptionValue.Trim().ToLower() == "other")
                {
                    TextBox otherTextBox = FindControl("ctl_txt_" + field.Id.ToString()) as TextBox;
                    if (otherTextBox != null)
                    {
                        otherFieldValue = otherTextBox.Text;
                    }
                }
            }
            KeyValuePair<int, FieldInfo> otherFieldInfo;
            if (!string.IsNullOrEmpty(otherFieldValue))
            {
                otherFieldInfo = new KeyValuePair<int, FieldInfo>(field.Id, new FieldInfo() { FieldEntity = field, FieldText = controlValue, FieldValue = otherFieldValue });
            }
            else
            {
                otherFieldInfo = new KeyValuePair<int, FieldInfo>(field.Id, new FieldInfo() { FieldEntity = field, FieldText = controlValue });
            }
            return otherFieldInfo;
        }

        public void InitializeUserProfile()
        {
            // Runs at most once per instance. A signed-in user gets their stored profile, or a new
            // enabled profile carrying their id if none is stored. An anonymous user gets a new
            // enabled profile with no id.
            if (_userProfile == null)
            {
                int userId = new MelraDex.Web.SecurityManager().UserId;

                if (userId > 0)
                {
                    _userProfile = _userService.GetUserProfile(userId);
                    if (_userProfile == null)
                    {
                        _userProfile = new PublicUserProfile();
                        _userProfile.PublicUserId = userId;
                        _userProfile.Enabled = true;
                    }
                }
                else
                {
                    _userProfile = new PublicUserProfile();
                    _userProfile.Enabled = true;
                }
            }
        }

        private void PopulateSalutation(string controlValue)
        {
            if (!string.IsNullOrEmpty(controlValue))
            {
                // int.Parse throws FormatException on text that is not a number. The salutation
                // drop-down posts ids, and an empty selection skips the parse.
                _userProfile.Salutation = new int?(int.Parse(controlValue, CultureInfo.InvariantCulture));
            }
        }

        private void PopulateCountry(string controlValue)
        {
            int country;
            // A country value that is not a number is ignored, unlike the salutation.
            if (!string.IsNullOrEmpty(controlValue) && int.TryParse(controlValue, out country))
            {
                _userProfile.CountryId = new int?(country);
            }
        }

        private bool GetBoolean(string controlValue)
        {
            bool submitLeadsForOtherVendorProducts = false;

            // Only the exact text "True", as written by ValidateAndReadCheckBoxData, counts as
            // true. "true" or "1" give false.
            if (controlValue == true.ToString())
            {
                submitLeadsForOtherVendorProducts = true;
            }

            return submitLeadsForOtherVendorProducts;
        }

        protected void ReadPredefinedFieldData(VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            // The profile is created before the switch, even for ids that write only the email,
            // password or flag fields.
            InitializeUserProfile();

            // Any predefined id without a case here is read but has no effect.
            switch (field.PredefinedFieldId)
            {
                case 1:
                    PopulateSalutation(controlValue);
                    break;
                case 2:
                    _userProfile.FirstName = controlValue;
                    break;
                case 3:
                    _userProfile.LastName = controlValue;
                    break;
                case 4:
                    _userProfile.AddressLine1 = controlValue;
                    break;
                case 5:
                    _userProfile.AddressLine2 = controlValue;
                    break;
                case 6:
                    _userProfile.City = controlValue;
                    break;
                case 7:
                    _userProfile.State = controlValue;
                    break;
                case 8:
                    PopulateCountry(controlValue);
                    break;
                case 13:
                    _userEmail = controlValue;
                    break;
                case 14:
                    _userProfile.PostalCode = controlValue;
                    break;
                case 15:
                    _userProfile.PhoneNumber = controlValue;
                    break;
                case 16:
                    _userProfile.Company = controlValue;
                    break;
                case 18:
                    _userPassword = controlValue;
                    break;
                case 20:
                    _userConfirmPassword = controlValue;
                    break;
                case 22:
                    _submitLeadsForOtherVendorProducts = GetBoolean(controlValue);
                    break;
                default:
                    break;
            }
        }

        private LeadFieldOptionCollection ReadLeadFieldOptions(string controlValue)
        {
            LeadFieldOptionCollection leadFieldOptions = new LeadFieldOptionCollection();
            if (!string.IsNullOrEmpty(controlValue))
            {
                // Pieces that are not numbers are skipped. For example, "4,x,9" yields options 4
                // and 9, and an empty value yields an empty collection.
                string[] tempLeadFieldOptionArray = controlValue.Split(new char[] { ',' });
                foreach (string optionIdText in tempLeadFieldOptionArray)
                {
                    int fieldOptionId;
                    if (int.TryParse(optionIdText, out fieldOptionId))
                    {
                        LeadFieldOption tempLeadFiledOption = new LeadFieldOption();
                        tempLeadFiledOption.FieldOptionId = fieldOptionId;
                        tempLeadFiledOption.Enabled = true;
                        leadFieldOptions.Add(tempLeadFiledOption);
                    }
                }
            }
            return leadFieldOptions;
        }

        private PublicUserFieldOptionCollection ReadUserFieldOptions(string controlValue)
        {
            PublicUserFieldOptionCollection userFieldOptions = new PublicUserFieldOptionCollection();
            if (!string.IsNullOrEmpty(controlValue))
            {
                string[] userFieldOptionArray = controlValue.Split(new char[] { ',' });
                foreach (string optionIdText in userFieldOptionArray)
                {
                    int fieldOptionId;
                    if (int.TryParse(optionIdText, out fieldOptionId))
                    {
                        PublicUserFieldOption publicUserFieldOption = new PublicUserFieldOption();
                        publicUserFieldOption.FieldOptionId = fieldOptionId;
                        publicUserFieldOption.Enabled = true;
                        userFieldOptions.Add(publicUserFieldOption);
                    }
                }
            }
            return userFieldOptions;
        }

        protected void ReadLeadFieldData(VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            // Builds one enabled LeadField per field and appends it, together with its options, to
            // the lead collection. Types without a case still add a LeadField with no value.
            LeadField leadField = new LeadField();
            leadField.FieldId = field.Id;
            leadField.Enabled = true;

            LeadFieldOptionCollection leadFieldOptions = new LeadFieldOptionCollection();

            switch (field.FieldType)
            {
                case FieldType.TextBox:
                case FieldType.TextArea:
                case FieldType.DateTime:
                case FieldType.CheckBox:
                    // Text-like values and check box "True"/"False" are stored as plain values.
                    // List types store option ids with IsFieldOption set.
                    leadField.FieldValue = controlValue;
                    break;
                case FieldType.CheckBoxList:
                case FieldType.RadioButtonList:
                    leadFieldOptions.AddRange(ReadLeadFieldOptions(controlValue));
                    leadField.IsFieldOption = true;
                    break;

                case FieldType.DropDownList:
                    LoadLeadFieldDropdownData(leadField, leadFieldOptions, field, controlValue);
                    break;
                default:
                    break;
            }

            LeadFieldInformation leadFieldInformation = new LeadFieldInformation();
            leadFieldInformation.LeadOptions.AddRange(leadFieldOptions);
            leadFieldInformation.LeadField = leadField;

            // Created on first use and then appended to across all lead fields read in this
            // request.
            if (_leadFieldInformationCollection == null)
            {
                _leadFieldInformationCollection = new LeadFieldInformationCollection();
            }

            _leadFieldInformationCollection.Add(leadFieldInformation);
        }


        private void LoadLeadFieldDropdownData(LeadField leadField, LeadFieldOptionCollection leadFieldOptions, VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            string otherFieldValue = string.Empty;
            FieldOption fieldOption = null;
            int number;
            // A selection that is not a number, or is empty, loads no option, so the "other" text
            // is skipped. The field is still marked as an option field.
            if (!string.IsNullOrEmpty(controlValue) && int.TryParse(controlValue, out number))
            {
                fieldOption = _fieldService.GetFieldOption(number);
            }

            if (fieldOption != null && fieldOption.FieldOptionValue.Trim().ToLower() == "other")
            {
                TextBox otherTextBox = FindControl("ctl_txt_" + field.Id.ToString()) as TextBox;
                if (otherTextBox != null)
                {
                    otherFieldValue = otherTextBox.Text;
                }
            }

            // The typed "other" text is stored as the value, alongside the selected option id
            // added below.
            if (!string.IsNullOrEmpty(otherFieldValue))
            {
                leadField.FieldValue = otherFieldValue;
            }

            leadFieldOptions.AddRange(ReadLeadFieldOptions(controlValue));
            leadField.IsFieldOption = true;
        }

        protected void ReadUserFieldData(VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            // Mirrors ReadLeadFieldData for user fields, building one enabled PublicUserField per
            // field.
            PublicUserField userField = new PublicUserField();
            userField.FieldId = field.Id;
            userField.Enabled = true;

            PublicUserFieldOptionCollection userFieldOptions = new PublicUserFieldOptionCollection();

            switch (field.FieldType)
            {
                case FieldType.TextBox:
                case FieldType.TextArea:
                case FieldType.DateTime:
                case FieldType.CheckBox:
                    userField.FieldValue = controlValue;
                    break;
                case FieldType.CheckBoxList:
                case FieldType.RadioButtonList:
                    userFieldOptions.AddRange(ReadUserFieldOptions(controlValue));
                    userField.IsFieldOption = true;
                    break;

                case FieldType.DropDownList:
                    LoadUserFieldDropdownData(userField, userFieldOptions, field, controlValue);
                    break;

                default:
                    break;
            }

            PublicUserFieldInformation userFieldInformation = new PublicUserFieldInformation();
            userFieldInformation.UserField = userField;
            userFieldInformation.UserFieldOptions.AddRange(userFieldOptions);

            // Created on first use and shared by every user field read in this request.
            if (_userFieldInformationCollection == null)
            {
                _userFieldInformationCollection = new PublicUserFieldInformationCollection();
            }

            _userFieldInformationCollection.Add(userFieldInformation);
        }

        private void LoadUserFieldDropdownData(PublicUserField publicUserField, PublicUserFieldOptionCollection userFieldOptions, VerticalPlatform.Core.Data.Entities.Field field, string controlValue)
        {
            string otherFieldValue = string.Empty;
            FieldOption fieldOption = null;
            int number;
            if (!string.IsNullOrEmpty(controlValue) && int.TryParse(controlValue, out number))
            {
                fieldOption = _fieldService.GetFieldOption(number);
            }

            // The same "other" rule as the lead path: the companion text is taken only when the
            // selected option's text is "other".
            if (fieldOption != null && fieldOption.FieldOptionValue.Trim().ToLower() == "other")
            {
                TextBox otherTextBox = FindControl("ctl_txt_" + field.Id.ToString()) as TextBox;
                if (otherTextBox != null)
                {
                    otherFieldValue = otherTextBox.Text;
                }
            }

            if (!string.IsNullOrEmpty(otherFieldValue))
            {
                publicUserField.FieldValue = otherFieldValue;
            }

            userFieldOptions.AddRange(ReadUserFieldOptions(controlValue));
            publicUserField.IsFieldOption = true;
        }


        #endregion

        protected override void OnPreRender(EventArgs e)
        {
            // The base runs first. Everything below depends on rendering having finished, because
            // it reads ids and scripts collected while rendering.
            base.OnPreRender(e);

            string script = "~/Modules/BaseForm.js";
            // The script file is registered only when it exists on disk and the page is a
            // PageBase. The generated code below calls into it.
            if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(script)))
            {
                PageBase basePage = Page as PageBase;
                if (basePage != null)
                {
                    basePage.AddControlJavaScript(script);
                }
            }

            if (!string.IsNullOrEmpty(_confirmPasswordTextBoxId) && !string.IsNullOrEmpty(_confirmPasswordListId))
            {
                // If no password box was rendered, its id and list id are joined in as empty
                // strings.
                _clientScripts.Append("isValid = VP.Forms.BaseForm.ValidateRegistrationConfirmPassword('" + _passwordTextBoxId + "','" + _confirmPasswordTextBoxId + "','" + _passwordListId + "','" + _confirmPasswordListId + "') && isValid;");

            }

            // With no validators queued, the function simply returns true.
            string formClientValidate = "VP.Forms.BaseForm.ClientValidate = function(){isValid=true;" + _clientScripts.ToString() + "return isValid;};";

            // Only the first form on a page that registers this key keeps its validation function.
            // Later instances leave the existing one in place.
            if (!MelraDex.Web.SiteContext.Current.PageScripts.ContainsKey("BaseFormValidate"))
            {
                MelraDex.Web.SiteContext.Current.PageScripts.Add("BaseFormValidate", formClientValidate);
            }

            if (_startupScripts.Length > 0)
            {
                string startupScript = "$(document).ready(function() {" + _startupScripts.ToString() + "});";
                MelraDex.Web.SiteContext.Current.PageScripts.Add("BaseFormStartup", startupScript);
            }
        }

        private string RenderFileUpload(VerticalPlatform.UI.Forms.Core.Field uifield, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            string controlId = string.Empty;

            VerticalPlatform.Core.Data.Entities.Field file = _fieldService.GetField(uifield.Id);
            if (file != null)
            {
                FileUpload control = new FileUpload();
                control.ID = "ctl_" + file.Id.ToString();

                if (!string.IsNullOrWhiteSpace(uifield.CssClass))
                {
                    control.CssClass = uifield.CssClass;
                }

                // " multi" is added after any configured class, and the accept value and file
                // limit are set as plain attributes for the client.
                control.CssClass += " multi";
                control.Attributes.Add("accept", "gif|jpg|png|jpeg");
                control.Attributes.Add("maxlength", MaxFilesInFileuploader.ToString(CultureInfo.InvariantCulture));

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                    FormPlaceholder.Controls.Add(control);
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
                else
                {
                    FormPlaceholder.Controls.Add(control);
                }

                AddValidators(file, control.ClientID, listId, pageId, uifield);

                // The collections are appended after the validators here, but in the same call, so
                // the parallel indexes still line up.
                isRequired = uifield.IsRequired;
                _formFieldCollection.Add(uifield);
                _fieldCollection.Add(file);
                controlId = control.ClientID;
            }
            return controlId;
        }

        private string RenderRating(VerticalPlatform.UI.Forms.Core.Field uifield, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            string controlId = string.Empty;

            VerticalPlatform.Core.Data.Entities.Field file = _fieldService.GetField(uifield.Id);
            if (file != null)
            {
                // The rating container is literal HTML, so its id is exactly "ctl_{fieldId}" with
                // no naming prefix. That is why the selector below uses it directly, while the
                // hidden field needs its ClientID.
                string placeholderId = "ctl_" + file.Id.ToString();
                StringBuilder control = new StringBuilder();
                control.Append("<div id=\"" + placeholderId + "\" ");

                if (!string.IsNullOrWhiteSpace(uifield.CssClass))
                {
                    control.Append("class=\"" + uifield.CssClass + "\" ");
                }

                control.Append("></div>");

                HiddenField hdnField = new HiddenField();
                hdnField.ID = "hdn_" + file.Id.ToString();

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                    FormPlaceholder.Controls.Add(new LiteralControl(control.ToString()));
                    FormPlaceholder.Controls.Add(hdnField);
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
                else
                {
                    FormPlaceholder.Controls.Add(new LiteralControl(control.ToString()));
                    FormPlaceholder.Controls.Add(hdnField);
                }

                string rating = "$('#" + placeholderId + "').vprating({'ratingValueHolder' : '" + hdnField.ClientID + "'});";
                _startupScripts.Append(rating);

                // Validation targets the hidden field, because the rating value exists only there.
                // The method always returns an empty id, so labels are not linked to ratings.
                AddValidators(file, hdnField.ClientID, listId, pageId, uifield);

                isRequired = uifield.IsRequired;
                _formFieldCollection.Add(uifield);
                _fieldCollection.Add(file);
            }
            return controlId;
        }

        private string RenderContentPicker(VerticalPlatform.UI.Forms.Core.Field uifield, int level, string pageId, string listId, out bool isRequired)
        {
            isRequired = false;
            string controlId = string.Empty;

            VerticalPlatform.Core.Data.Entities.Field field = _fieldService.GetField(uifield.Id);
            if (field != null)
            {
                TextBox control = new TextBox();
                control.ID = "ctl_" + field.Id.ToString();

                if (!string.IsNullOrWhiteSpace(uifield.CssClass))
                {
                    control.CssClass = uifield.CssClass;
                }

                HiddenField hdnField = new HiddenField();
                hdnField.ID = "hdn_" + field.Id.ToString();

                // The hook can prefill both the visible text and the hidden id before the controls
                // are added.
                PopulateContentPickerValues(uifield, control, hdnField);

                if (level == 1)
                {
                    FormPlaceholder.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                    FormPlaceholder.Controls.Add(control);
                    FormPlaceholder.Controls.Add(hdnField);
                    FormPlaceholder.Controls.Add(new LiteralControl("</div>"));
                }
                else
                {
                    FormPlaceholder.Controls.Add(control);
                    FormPlaceholder.Controls.Add(hdnField);
                }

                // The plugin receives the site id, the content type id and the hidden field id,
                // which is where the chosen content id is kept for the read pass.
                string script = "$('#" + control.ClientID + "').contentPicker({'siteId' : '" + SiteId.ToString() + "','contentTypeId' : '" + uifield.ContentTypeId.ToString() + "','contentIdHolder' : '" + hdnField.ClientID + "'});";
                _startupScripts.Append(script);

                AddValidators(field, control.ClientID, listId, pageId, uifield);

                isRequired = uifield.IsRequired;
                _formFieldCollection.Add(uifield);
                _fieldCollection.Add(field);
                controlId = control.ClientID;
            }
            return controlId;
        }

        private bool ValidateAndReadContentPickerData(TextBox textbox, HiddenField hiddenField, int fieldIndex)
        {
            bool isValid = false;
            if (textbox != null)
            {
                string controlValue = textbox.Text.Trim();
                // Checks the trimmed text, then stores it with the trimmed hidden id directly in
                // formData, skipping ReadPostBackData and its lead and user paths.
                if (ValidateRequiredField(_formFieldCollection[fieldIndex], controlValue)
                    && ValidateRegularExpressionField(_formFieldCollection[fieldIndex], controlValue))
                {
                    isValid = true;
                    VerticalPlatform.Core.Data.Entities.Field field = _fieldCollection[fieldIndex];
                    formData.Add(field.Id,
                       new FieldInfo() { FieldEntity = field, FieldText = controlValue, FieldValue = hiddenField.Value.Trim() });
                }
            }
            return isValid;
        }

        private bool ValidateAndReadRatingData(HiddenField hiddenField, int fieldIndex)
        {
            bool isValid = false;
            if (hiddenField != null)
            {
                // The rating is read from the hidden field, and any regular expression is applied
                // to that value.
                string controlValue = hiddenField.Value.Trim();
                if (ValidateRequiredField(_formFieldCollection[fieldIndex], controlValue)
                    && ValidateRegularExpressionField(_formFieldCollection[fieldIndex], controlValue))
                {
                    isValid = true;
                    VerticalPlatform.Core.Data.Entities.Field field = _fieldCollection[fieldIndex];
                    formData.Add(field.Id,
                       new FieldInfo() { FieldEntity = field, FieldText = controlValue });
                }
            }
            return isValid;
        }

        private bool ValidateFileUploadData(FileUpload fileUpload, int fieldIndex)
        {
            bool result = true;
            VerticalPlatform.UI.Forms.Core.Field formField = _formFieldCollection[fieldIndex];

            // The pattern is matched against the posted file name. For example, \.(jpg|png)$
            // rejects "a.gif". No presence check is made here, so a required upload with no file
            // still returns true; only the client script enforces it.
            if (!string.IsNullOrWhiteSpace(formField.RegularExpression) && fileUpload.HasFile)
            {
                foreach (var upFile in new[] { fileUpload.PostedFile })
                {
                    if (!ValidateRegularExpressionField(formField, upFile.FileName))
                    {
                        result = false;
                        this.validationMessages.Append(formField.RegularExpressionMessage);
                        break;
                    }
                }
            }

            int maxSize;
            // If MaxLength is not a number, this whole block, including storing the bytes, is
            // skipped. The size is in kilobytes with integer division. For example, with a limit
            // of 600, 614,400 bytes gives 600 and passes, while 615,424 bytes gives 601 and fails.
            if (fileUpload.HasFile && int.TryParse(formField.MaxLength, out maxSize))
            {
                // Only the files posted to this control are checked.
                IList<HttpPostedFile> hfc = new[] { fileUpload.PostedFile };
                for (int i = 0; i < hfc.Count; i++)
                {
                    HttpPostedFile hpf = hfc[i];
                    if (hpf.ContentLength > 0)
                    {

                        if (hpf.ContentLength / 1024 > maxSize)
                        {
                            result = false;
                            this.validationMessages.Append("Uploaded file should be " + maxSize.ToString() + " kb or less. ");
                            break;
                        }

                        BinaryReader reader = new BinaryReader(hpf.InputStream);
                        // Reads exactly ContentLength bytes into uploadedFiles before the image
                        // checks below, which then decode from that stored copy.
                        this.uploadedFiles.Add(hpf.FileName, reader.ReadBytes(hpf.ContentLength));
                        // Data that is not an image is rejected. The Bitmap and the stream
                        // are not disposed.
                        System.Drawing.Bitmap image;
                        try
                        {
                            image = new System.Drawing.Bitmap(new MemoryStream(this.uploadedFiles[hpf.FileName]));
                        }
                        catch (ArgumentException)
                        {
                            result = false;
                            this.validationMessages.Append("The file you uploaded is not a valid image. ");
                            break;
                        }
                        // Decoded images smaller than 400 by 300 pixels in either dimension are
                        // rejected, with a message added to validationMessages.
                        if (image.Width < 400 || image.Height < 300)
                        {
                            result = false;
                            this.validationMessages.Append("The file you uploaded needs to be at least 400 x 300 pixels. ");
                            break;
                        }
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Empty unless overridden. RenderField calls it before each field on review forms, and the
        /// SetReviewAuthorData overloads can use what it loads.
        /// </summary>
        protected virtual void LoadReviewAuthor()
        { }

        protected virtual void SetReviewAuthorData(TextBox control, VerticalPlatform.Core.Data.Entities.Field field)
        { }
        protected virtual void SetReviewAuthorData(DropDownList control, VerticalPlatform.Core.Data.Entities.Field field)
        { }
        /// <summary>
        /// Empty unless overridden, so content pickers start with blank text and an empty hidden
        /// value.
        /// </summary>
        protected virtual void PopulateContentPickerValues(VerticalPlatform.UI.Forms.Core.Field field, TextBox textBox, HiddenField hiddenField)
        { }
    }
}
