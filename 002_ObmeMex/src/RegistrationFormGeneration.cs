/*
 * Turns a form tree of pages, panels and fields into one HTML string, with embedded jQuery script,
 * for the registration dialog on the sign-in page. AddForm passes the form's children to AddPages,
 * which writes each page and hands its children to the recursive AddElements. AddElements places
 * panels by depth and sends each field to AddField, which picks one writer per field type. Every
 * writer appends to shared instance builders: page markup, a hidden list mapping stored field ids
 * to control ids, validation calls, label-linking calls and date-picker setup, which AddPages
 * joins at the end. The builders are never cleared, so one instance accumulates the output of
 * every form it builds.
 */
using System;
using System.Globalization;
using System.Text;
using System.Web;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;
using VerticalPlatform.Core.Services;
using VerticalPlatform.UI.Forms.Core;
using MelraDex.Web;
using Field = VerticalPlatform.UI.Forms.Core.Field;
using Page = VerticalPlatform.UI.Forms.Core.Page;
using Form = VerticalPlatform.UI.Forms.Core.Form;
namespace ObmeMex
{
    /// <summary>
    /// This class is used to generate registraiton from lightweight html to show on sign in page.
    /// </summary>
    internal class RegistrationFormGeneration
    {
        /// <summary>
        /// Builder object to store html generated
        /// </summary>
        private StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Builder object to store unique key for each field entered.
        /// </summary>
        private StringBuilder sbFields = new StringBuilder("<div id='hiddenFields' style='visibility:hidden'>");
        /// <summary>
        /// Builder object to store validations.
        /// </summary>
        private StringBuilder sbClientScript = new StringBuilder();
        /// <summary>
        /// Builder object to store label script.
        /// </summary>
        private StringBuilder sbLabelScript = new StringBuilder();
        /// <summary>
        /// Builder object to store datepicker script.
        /// </summary>
        private StringBuilder sbDatePickerScript = new StringBuilder();

        /// <summary>
        /// Service object used to get fields from db.
        /// </summary>
        private FieldService _fieldService = ServiceFactory.CreateService<FieldService>();
        /// <summary>
        /// Service object used to get countries,salutations from db.
        /// </summary>
        private UserService _userService = ServiceFactory.CreateService<UserService>();

        /// <summary>
        /// Id of password controlId.
        /// </summary>
        private string passwordTextBoxId;
        /// <summary>
        /// Id of confirmpassword controlId.
        /// </summary>
        private string confirmPasswordTextBoxId;
        /// <summary>
        /// List Id of password controlId.
        /// </summary>
        private string passwordListId;
        /// <summary>
        /// List id of confirmpassword controlId.
        /// </summary>
        private string confirmPasswordListId;

        /// <summary>
        /// Method to to add lightweight html of form on sign in page start point of recursive logic.
        /// </summary>
        /// <param name="form">Form object</param>
        /// <returns>Lightweight html</returns>
        internal string AddForm(Form form)
        {
            // Only the form's children are used; the form node itself writes no markup.
            return AddPages(form.Children);
        }
        /// <summary>
        /// Method to add lightweight html under a pagenode
        /// </summary>
        /// <param name="children">Child nodes of page</param>
        /// <returns>light weight html</returns>
        internal string AddPages(FormElement[] children)
        {
            // With no children the page loop is skipped, but the hidden field list and every
            // script block below are still written.
            if (children.Length > 0)
            {
                Site site = SiteContext.Current.Site;
                // The privacy policy parameter is looked up once for the current site and reused
                // for every page. A null parameter or an empty value leaves the link out.
                SiteParameter privacyPolicyParameter = ServiceFactory.CreateService<SiteService>().GetSiteParameter(site.Id, ParameterType.PrivacyPolicy);
                // The count advances over every child, not just pages, so page ids follow position
                // among all children: a non-page node at index 0 makes the first page p_1.
                for (int count = 0; count < children.Length; count++)
                {
                    // Children that are not Page nodes write nothing at this level.
                    Page pageNode = children[count] as Page;
                    if (pageNode != null)
                    {
                        // The base classes formHolder and module are always present; the page's
                        // own class is appended after a space.
                        string cssClass = "formHolder module";
                        if (!String.IsNullOrEmpty(pageNode.CssClass))
                        {
                            cssClass = cssClass + " " + pageNode.CssClass;
                        }
                        // The page id prefixes every nested element id and is also passed to
                        // buttons and validators, so it must differ between pages.
                        string pageId = "p_" + count;
                        sb.Append("<div id=\"" + pageId + "\" class=\"" + cssClass + "\">");
                        // The page's error message is stored in a hidden div with the class
                        // hiddenPageError; nothing here makes it visible.
                        sb.Append("<div style=\"display:none;\" class=\"hiddenPageError\">" + pageNode.ErrorMessage + "</div>");
                        sb.Append("<div class='close'>");
                        // The close button calls VP.Login.HideDialog when clicked.
                        sb.Append("\t\t<input type='button' class='closeButton' Id='btnCloseRegister' onclick='VP.Login.HideDialog();' value='X'/>");
                        sb.Append("</div>");
                        sb.Append("<h1>" + pageNode.Title + "</h1>");
                        sb.Append("<ul class=\"formList\">");
                        sb.Append("<li class='signIn'>");
                        sb.Append("\t\t<span class='spanSignIn'>");
                        sb.Append("\t\t\tDo you want to Sign In?");
                        sb.Append("\t\t</span>");
                        // The sign-in link carries only an id, btnSignIn, with no href or onclick
                        // of its own.
                        sb.Append("\t\t<a title='Sign In' Id='btnSignIn'>Sign In</a>");
                        sb.Append("</li>");
                        // Page children start at level 0. The page id serves both as the parent
                        // for child ids and as the page id, and the list id stays empty until a
                        // level-0 panel sets it.
                        AddElements(pageNode.Children, 0, pageId, string.Empty, pageId);
                        if (privacyPolicyParameter != null && !string.IsNullOrEmpty(privacyPolicyParameter.ParameterValue))
                        {
                            sb.Append("<li class='privacyPolicy'>");
                            sb.Append("<a href='" + privacyPolicyParameter.ParameterValue + "' title='Privacy Policy' target='_blank'>");
                            sb.Append("Privacy Policy");
                            sb.Append("</a>");
                            sb.Append("</li>");
                        }
                        // The privacy policy item above is added after all of the page's elements,
                        // so it is the last item in the list.
                        sb.Append("</ul>");
                        sb.Append("</div>");
                    }
                }
            }
            // sbFields opened its hiddenFields div when the instance was created; the closing tag
            // is added here, after every field has registered its mapping.
            sb.Append(sbFields.ToString() + "</div>");
            // The site init call is wrapped in jQuery's document ready, so it runs once the markup
            // above is in the page.
            sb.Append("<script type='text/javascript'>$(document).ready(function () { $.vp.site.init();});</script>");
            // Label and date-picker scripts are written only when some field produced them. They
            // are plain script blocks, not ready handlers.
            if (sbLabelScript.Length > 0)
            {
                sb.Append("<script type='text/javascript'>" + sbLabelScript.ToString() + "</script>");
            }
            if (sbDatePickerScript.Length > 0)
            {
                sb.Append("<script type='text/javascript'>" + sbDatePickerScript.ToString() + "</script>");
            }
            // The confirm-password check is only added when both a password and a confirm-password
            // text box were written. It is appended after every field validator, and the list ids
            // recorded with each box are passed along.
            if (!string.IsNullOrEmpty(confirmPasswordTextBoxId) && !string.IsNullOrEmpty(passwordTextBoxId))
            {
                sbClientScript.Append("isValid = VP.Login.ValidateRegistrationConfirmPassword('" + passwordTextBoxId + "','" + confirmPasswordTextBoxId + "','" + passwordListId + "','" + confirmPasswordListId + "') && isValid;");
            }
            // ClientValidate starts with isValid true, and each collected statement has the form
            // isValid = call && isValid. Because the call sits on the left of &&, every validation
            // call still runs after an earlier one fails, and the function returns false if any of
            // them failed.
            sb.Append("<script type='text/javascript'>VP.Login.ClientValidate = function(){isValid=true;" + sbClientScript.ToString() + "return isValid;}</script>");
            return sb.ToString();
        }
        /// <summary>
        /// Method to add lightweight html under panel,field node
        /// </summary>
        /// <param name="elements">Child node</param>
        /// <param name="level">Depth of node from page</param>
        /// <param name="parentId">Parent nodeid(control Id)</param>
        /// <param name="listId">lightweight html tagname</param>
        /// <param name="pageId">Page id</param>
        private void AddElements(FormElement[] elements, int level, string parentId, string listId, string pageId)
        {
            // The previous field's type, id and required flag carry between loop turns so that a
            // label and its input can be linked. Unknown means no previous field exists.
            string lastControlId = string.Empty;
            VerticalPlatform.Core.Data.Entities.FieldType lastFieldType = VerticalPlatform.Core.Data.Entities.FieldType.Unknown;
            bool isLastRequired = false;
            for (int count = 0; count < elements.Length; count++)
            {
                // adLevel is how far the child depth advances. It is 1, except for a two-column
                // top-level panel, which moves its children straight to level 3 so that they
                // become column divs.
                int adLevel = 1;
                // parentIdAd is this element's own id, built from the parent id and the position:
                // the first element under page p_0 is p_0_0, and that element's third child is
                // p_0_0_2.
                string parentIdAd = parentId + "_" + count;
                if (elements[count] is Panel)
                {
                    // A panel breaks any label pairing, so a field after a panel never links to a
                    // field before it.
                    lastControlId = string.Empty;
                    lastFieldType = VerticalPlatform.Core.Data.Entities.FieldType.Unknown;
                    isLastRequired = false;
                    Panel panelNode = elements[count] as Panel;
                    // Level-0 panels become list items in the page's formList.
                    if (level == 0)
                    {
                        // A top-level panel whose only child is a Break field gets no wrapper. The
                        // break writes its own list item, and continue skips the closing tags
                        // further down.
                        if (panelNode.Children != null && panelNode.Children.Length == 1)
                        {
                            if (panelNode.Children[0] is Field && ((Field)panelNode.Children[0]).FieldType == VerticalPlatform.Core.Data.Entities.FieldType.Break)
                            {
                                Field fieldNode = panelNode.Children[0] as Field;
                                bool isReq;
                                // The required flag of a break is not needed, so isReq is ignored.
                                AddField(fieldNode, level + 1, parentIdAd, listId, count, out isReq, pageId);
                                continue;
                            }
                        }
                        string cssClass = "module";
                        if (!String.IsNullOrEmpty(panelNode.CssClass))
                        {
                            cssClass = cssClass + " " + panelNode.CssClass;
                        }

                        // A collapsible panel only gains the collapsible class here; no script is
                        // attached to it in this method.
                        if (panelNode.Collapsible)
                        {
                            cssClass += " collapsible";
                        }
                        // listId is reassigned to this list item's id. This panel's descendants,
                        // and any later fields in this same call, then use it for email checks,
                        // validators and password tracking.
                        listId = parentIdAd;
                        sb.Append("<li id=\"" + parentIdAd + "\" class=\"" + cssClass + "\">");
                        // A two-column panel opens two extra divs, which the matching closing
                        // block below closes.
                        if (panelNode.Columns == 2)
                        {
                            sb.Append("<div class=\"inputElements module\">");
                            sb.Append("<div class=\"twoColumn module\">");
                            // With adLevel 3 the children are written at level 3, where nested
                            // panels become column1 or column2 divs.
                            adLevel = 3;
                        }
                    }
                    else if (level == 1)
                    {
                        // At level 1 a nested panel wraps its content in an inputElements div.
                        // Fields written at level 1 also add their own inputElements wrapper.
                        sb.Append("<div class=\"inputElements\">");
                    }
                    else if (level == 2)
                    {
                        // At level 2 the column count picks the class: exactly 2 gives twoColumn,
                        // and any other value gives oneColumn.
                        string cssClass = "oneColumn";
                        if (panelNode.Columns == 2)
                        {
                            cssClass = "twoColumn";
                        }
                        sb.Append("<div class=\"" + cssClass + " module\">");
                    }
                    else if (level == 3)
                    {
                        // Only the panel at index 1 gets column2; every other index, including 2
                        // and above, gets column1.
                        string cssClass = "column1";
                        if (count == 1)
                        {
                            cssClass = "column2";
                        }
                        // Column divs carry their own id, so a field label inside one takes that
                        // id as its prefix.
                        sb.Append("<div id=\"" + parentIdAd + "\" class=\"" + cssClass + "\">");
                    }
                    else
                    {
                        // A panel deeper than level 3 ends the whole call, so that panel and every
                        // later sibling at this depth write nothing. No closing tag is needed
                        // because nothing was opened.
                        return;
                    }
                    // Children are written at the new depth with this panel's id as their parent.
                    // An empty child list writes only the opening and closing tags.
                    if (panelNode.Children.Length > 0)
                    {
                        AddElements(panelNode.Children, level + adLevel, parentIdAd, listId, pageId);
                    }
                    // The closing tags mirror the opening branch: level 0 closes the list item,
                    // plus the two column divs when it opened them, and every other level closes
                    // one div.
                    if (level == 0)
                    {
                        if (panelNode.Columns == 2)
                        {
                            sb.Append("</div>");
                            sb.Append("</div>");
                        }
                        sb.Append("</li>");
                    }
                    else
                    {
                        sb.Append("</div>");
                    }
                }
                else if (elements[count] is Field)
                {
                    // The current field's type, id and required flag start empty and are filled
                    // from whichever branch writes the field.
                    Field fieldNode = elements[count] as Field;
                    VerticalPlatform.Core.Data.Entities.FieldType currentType = VerticalPlatform.Core.Data.Entities.FieldType.Unknown;
                    string currentControlId = string.Empty;
                    bool currentIsRequired = false;
                    // Fields pair by position: an even index starts a pair and the next odd index
                    // completes it. With a label at 0 and a text box at 1, index 0 only records
                    // the label and index 1 links them. A label at 1 and a text box at 2 are never
                    // linked.
                    if (count % 2 == 0)
                    {
                        lastFieldType = fieldNode.FieldType;
                        bool isReq;
                        // On an even index the new field is stored straight into the
                        // previous-field variables before the comparison below.
                        lastControlId = AddField(fieldNode, level, parentId, listId, count, out isReq, pageId);
                        isLastRequired = isReq;
                        currentType = lastFieldType;
                        currentControlId = lastControlId;
                        currentIsRequired = isLastRequired;
                    }
                    else
                    {
                        // On an odd index the previous-field variables still hold the even field,
                        // so the two can be compared.
                        currentType = fieldNode.FieldType;
                        bool isReq;
                        currentControlId = AddField(fieldNode, level, parentId, listId, count, out isReq, pageId);
                        currentIsRequired = isReq;
                    }

                    // On an even index the previous and current values are the same field, so
                    // SetLableAttributes receives two equal types and writes nothing. Only an odd
                    // index can produce a link.
                    if (lastFieldType != VerticalPlatform.Core.Data.Entities.FieldType.Unknown && currentType != VerticalPlatform.Core.Data.Entities.FieldType.Unknown)
                    {
                        SetLableAttributes(lastFieldType, currentType, lastControlId, currentControlId, currentIsRequired, isLastRequired);
                    }
                    // The current field becomes the previous one for the next turn.
                    lastFieldType = currentType;
                    lastControlId = currentControlId;
                    isLastRequired = currentIsRequired;
                }
            }
        }
        /// <summary>
        /// Method to set lable for attributes for textbox etc
        /// </summary>
        /// <param name="previousFieldType">Lable filed type</param>
        /// <param name="currentFieldType">Textbox</param>
        /// <param name="previousControlId">Control id of lable</param>
        /// <param name="currentControlId">Cntrol id of textbox</param>
        /// <param name="currentIsRequired">Required field or not.</param>
        /// <param name="previousIsRequired">Required field or not</param>
        private void SetLableAttributes(VerticalPlatform.Core.Data.Entities.FieldType previousFieldType, VerticalPlatform.Core.Data.Entities.FieldType currentFieldType, string previousControlId, string currentControlId, bool currentIsRequired,
                                                       bool previousIsRequired)
        {
            // A pair is linked in either order, label then input or input then label. In both
            // cases the label id goes first, and the required flag comes from the input, not the
            // label. Any other pair, such as two inputs, writes nothing.
            switch (previousFieldType)
            {
                case VerticalPlatform.Core.Data.Entities.FieldType.Label:
                    {
                        // Only text boxes, text areas, drop-downs, date pickers and check box
                        // lists count as inputs that a label can point to.
                        if (currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.TextBox
                         || currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.TextArea
                         || currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.DropDownList
                         || currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.DatePicker
                         || currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.CheckBoxList
                            )
                        {
                            SetLabelAttributes(previousControlId, currentControlId, currentIsRequired);
                        }
                    }
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.TextBox:
                case VerticalPlatform.Core.Data.Entities.FieldType.TextArea:
                case VerticalPlatform.Core.Data.Entities.FieldType.DropDownList:
                case VerticalPlatform.Core.Data.Entities.FieldType.DatePicker:
                case VerticalPlatform.Core.Data.Entities.FieldType.CheckBoxList:
                    {
                        if (currentFieldType == VerticalPlatform.Core.Data.Entities.FieldType.Label)
                        {
                            // The arguments are swapped here so that the label, which is now the
                            // current field, is still passed as the label id.
                            SetLabelAttributes(currentControlId, previousControlId, previousIsRequired);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Method to set the attributes for lable.
        /// </summary>
        /// <param name="labelId">Control id of the label</param>
        /// <param name="elementId">Control id of the textbox</param>
        /// <param name="isRequired">Required field</param>
        private void SetLabelAttributes(string labelId, string elementId, bool isRequired)
        {
            // An empty element id means the input writer returned nothing, for example because its
            // stored field record was missing, so no script is written.
            if (!string.IsNullOrEmpty(elementId))
            {
                // The script finds the label inside the loginPopup element and sets its for
                // attribute to the input's id, tying the label to that input.
                sbLabelScript.Append("$('#loginPopup').find('label#" + labelId + "').attr('for','" + elementId + "');");
                if (isRequired)
                {
                    // A required input gets a bold asterisk appended to its label text.
                    sbLabelScript.Append("$('#loginPopup').find('label#" + labelId + "').append('<strong>*</strong>');");
                }
            }
        }
        /// <summary>
        /// Method to add lightweight html.
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of field from pagenode</param>
        /// <param name="parentId">Control id of parent</param>
        /// <param name="listId">Id of lightweight html</param>
        /// <param name="index">Index</param>
        /// <param name="isRequired">status of control required or not</param>
        /// <param name="pageId">Page id of page</param>
        /// <returns>Control Id of the control</returns>
        private string AddField(Field field, int level, string parentId, string listId, int index, out bool isRequired, string pageId)
        {
            // isRequired starts false, so types whose writers never set it, such as labels,
            // buttons, radio lists and single check boxes, always report not required.
            isRequired = false;
            string controlId = string.Empty;
            // A type without a case writes nothing and returns an empty id. Text box, drop-down,
            // text area, date picker and single check box return a control id, a label returns its
            // label id, and every other type returns an empty string.
            switch (field.FieldType)
            {
                case VerticalPlatform.Core.Data.Entities.FieldType.Label:
                    // A label is given the container's id as its parent and its own position as
                    // the index, not its stored field id.
                    controlId = AddLabel(field, parentId, index);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.TextBox:
                    controlId = AddTextBox(field, level, listId, out isRequired, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.DropDownList:
                    controlId = AddDropDownList(field, level, listId, out isRequired, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.Description:
                    controlId = AddDescription(field);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.TextArea:
                    controlId = AddTextArea(field, level, listId, out isRequired, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.CheckBoxList:
                    controlId = AddCheckBoxList(field, level, listId, out isRequired, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.RadioButtonList:
                    controlId = AddRadioButtonList(field, level);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.Html:
                    controlId = AddHtml(field);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.Button:
                    controlId = AddButton(field, level, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.Break:
                    controlId = AddBreak(field);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.DatePicker:
                    controlId = AddDatePicker(field, level, listId, out isRequired, pageId);
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.CheckBox:
                    controlId = AddCheckBox(field);
                    break;
            }
            return controlId;
        }

        /// <summary>
        /// Method to add lightweight html for label control
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="parentId">Control id of parent</param>
        /// <param name="index">Index</param>
        /// <returns>Control id of label</returns>
        private string AddLabel(Field field, string parentId, int index)
        {
            // For a label at index 1 under parent p_0_0 the id is p_0_0_1. This is the id
            // SetLabelAttributes later looks up.
            string labelId = parentId + "_" + index;
            string cssClass = "description";
            // The description class is always present; the field's own class is appended after a
            // space.
            if (!String.IsNullOrEmpty(field.CssClass))
            {
                cssClass = cssClass + " " + field.CssClass;
            }
            sb.Append("<label id=\"" + labelId + "\" class=\"" + cssClass + "\">");
            sb.Append(field.FieldText);
            sb.Append("</label>");
            return labelId;
        }
        /// <summary>
        /// Method to add textbox to lightweight html
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of node</param>
        /// <param name="listId">ID of lightweight element</param>
        /// <param name="isRequired">Required field status</param>
        /// <param name="pageId">Page id of page</param>
        /// <returns>Contro Id of the textbox.</returns>
        private string AddTextBox(Field field, int level, string listId, out bool isRequired, string pageId)
        {
            isRequired = false;
            // The stored field record supplies the control id and the predefined id. If no record
            // is found, nothing is written and an empty id is returned, which later stops label
            // linking.
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                // The required flag comes from the form field node, not from the stored record.
                isRequired = field.IsRequired;
                if (level == 1)
                {
                    // At level 1 each input gets its own inputElements wrapper; at any other level
                    // it sits directly inside its parent's markup.
                    sb.Append("<div class=\"inputElements module\">");
                }
                // The control id is ctl_ plus the stored field id, so field 42 gives ctl_42. The
                // same id is used by the validators, the hidden mapping and the password check.
                string controlId = "ctl_" + fieldValue.Id;
                sb.Append("<input id=\"" + controlId + "\" ");
                if (!String.IsNullOrEmpty(field.CssClass))
                {
                    sb.Append("class=\"" + field.CssClass + "\" ");
                }
                // An empty MaxLength or a MaxLength of "0" writes no maxlength attribute.
                if (!String.IsNullOrEmpty(field.MaxLength) && field.MaxLength != "0")
                {
                    sb.Append("maxlength=\"" + field.MaxLength + "\" ");
                }

                // A text box without a predefined id is always a plain text input.
                if (fieldValue.PredefinedFieldId.HasValue)
                {
                    if (fieldValue.PredefinedFieldId == 13)
                    {
                        // Predefined id 13 adds a blur handler that passes the control id and the
                        // list id to VP.Login.CheckEmail.
                        sb.Append("onblur=\"VP.Login.CheckEmail('" + controlId + "','" + listId + "');\"");
                    }
                    if (fieldValue.PredefinedFieldId == 18)//Password
                    {
                        // Predefined id 18 becomes a password input that blocks copying. Its
                        // control id and list id are kept for the confirm-password check that
                        // AddPages writes.
                        sb.Append("type=\"password\" ");
                        sb.Append("oncopy=\"return false\" ");
                        passwordTextBoxId = controlId;
                        passwordListId = listId;
                    }
                    else if (fieldValue.PredefinedFieldId == 20)//Confiram Password
                    {
                        // Predefined id 20 becomes a password input that blocks pasting. AddPages
                        // only adds the matching check when both this id and the id from 18 are
                        // set.
                        sb.Append("type=\"password\" ");
                        sb.Append("onpaste=\"return false\" ");
                        confirmPasswordTextBoxId = controlId;
                        confirmPasswordListId = listId;
                    }
                    else
                    {
                        sb.Append("type=\"text\" ");
                    }
                }
                else
                {
                    sb.Append("type=\"text\" ");
                }
                sb.Append("/>");
                // Validators go to the script builder, so calling AddValidators here does not
                // change the order of the HTML.
                AddValidators(fieldValue, controlId, listId, pageId, field);
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    // Each mapping entry has the form storedId:controlId:typeNumber. For example,
                    // field 42 whose type value is 2 gives 42:ctl_42:2, and entries are separated
                    // by commas.
                    sbFields.Append(fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                if (level == 1)
                {
                    // This closes the level-1 wrapper opened before the input.
                    sb.Append("</div>");
                }
                return controlId;
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add dropdown list to lightweight html
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of node</param>
        /// <param name="listId">ID of lightweight element</param>
        /// <param name="isRequired">Required field status</param>
        /// <param name="pageId">Page id of page</param>
        /// <returns>Control Id of the control</returns>
        private string AddDropDownList(Field field, int level, string listId, out bool isRequired, string pageId)
        {
            isRequired = false;
            // As with text boxes, a missing stored record writes nothing and returns an empty id.
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                // The required flag comes from the form node and is returned to AddElements for
                // label marking.
                isRequired = field.IsRequired;
                string controlId = "ctl_" + fieldValue.Id;
                string attribute = string.Empty;
                if (!String.IsNullOrEmpty(field.CssClass))
                {
                    attribute = "class='" + field.CssClass + "' ";
                }
                sb.Append("<select id='" + controlId + "' " + attribute + ">");
                // The first option is always Select with an empty value, placed before any stored
                // choices.
                sb.Append("<option value=''>Select</option>");
                // A field without a predefined id lists its own stored options, each valued by
                // option id and showing its option text.
                if (!fieldValue.PredefinedFieldId.HasValue)
                {
                    foreach (FieldOption fieldOption in _fieldService.GetFieldOptions(field.Id))
                    {
                        sb.Append("<option value='" + fieldOption.Id + "'>" + fieldOption.FieldOptionValue + "</option>");
                    }
                }
                else
                {
                    // Predefined id 8 lists the enabled countries from the user service and marks
                    // the one with id 219 as selected. If that country is not among them, none is
                    // marked and the browser shows Select first.
                    if (fieldValue.PredefinedFieldId == 8)//country
                    {
                        foreach (Country country in _userService.GetEnabledCountries())
                        {
                            if (country.Id == 219)
                            {
                                sb.Append("<option selected='selected' value='" + country.Id + "'>" + country.Name + "</option>");
                            }
                            else
                            {
                                sb.Append("<option value='" + country.Id + "'>" + country.Name + "</option>");
                            }
                        }
                    }
                    // Predefined id 1 lists salutations. Any other predefined id leaves only the
                    // Select option.
                    if (fieldValue.PredefinedFieldId == 1)//salutation
                    {
                        foreach (Salutation salutation in _userService.GetSalutations())
                        {
                            sb.Append("<option value='" + salutation.Id + "'>" + salutation.Text + "</option>");
                        }
                    }
                }
                sb.Append("</select>");
                // A drop-down gets only a required check from AddValidators; any regular
                // expression on it is not used.
                AddValidators(fieldValue, controlId, listId, pageId, field);
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    sbFields.Append(fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
                return controlId;
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add lbel node as lightweight html p tag
        /// </summary>
        /// <param name="field">Field object</param>
        /// <returns>Empty string</returns>
        private string AddDescription(Field field)
        {
            // Description text goes into a helper paragraph. With no control and an empty id, it
            // never takes part in label linking.
            sb.Append("<p class=\"helper\">" + field.FieldText + "</p>");
            return string.Empty;
        }
        /// <summary>
        /// Method to add textarea to lightweight html
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">depth of node </param>
        /// <param name="listId">Unique namme of lightweight html</param>
        /// <param name="isRequird">Required or not</param>
        /// <param name="pageId">Page Id of page</param>
        /// <returns>Control Id of the control</returns>
        private string AddTextArea(Field field, int level, string listId, out bool isRequird, string pageId)
        {
            isRequird = false;
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                // A text area gets no maxlength attribute. Its required and pattern checks come
                // from AddValidators, exactly as for a text box.
                isRequird = field.IsRequired;
                string controlId = "ctl_" + fieldValue.Id;
                string attribute = string.Empty;
                if (!String.IsNullOrEmpty(field.CssClass))
                {
                    attribute = "class='" + field.CssClass + "' ";
                }
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                // The textarea is written empty, with only an id and an optional class.
                sb.Append("<textarea id='" + controlId + "' " + attribute + "></textarea>");
                AddValidators(fieldValue, controlId, listId, pageId, field);
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    sbFields.Append(fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
                return controlId;
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add radio button list to lightweight html.
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of the node</param>
        /// <returns>Empty string</returns>
        private string AddRadioButtonList(Field field, int level)
        {
            // A radio list is only written when its stored record exists. It never reports
            // required and gets no validator.
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                // Exactly two columns adds a twoColumn wrapper. Any column count above 1 splits
                // the options into columnN divs below.
                if (field.Columns == 2)
                {
                    sb.Append("<div class=\"twoColumn module\">");
                }

                VerticalPlatform.Core.Data.Collections.FieldOptionCollection fieldOptionCollection = _fieldService.GetFieldOptions(field.Id);
                // The rbn_ wrapper id is the control id registered in the hidden mapping for the
                // whole group.
                sb.Append("<div id='rbn_" + fieldValue.Id + "'>");
                // With Columns at 0 or below the loop never runs, and only the empty rbn_ wrapper
                // is written.
                for (int count = 1; count <= field.Columns; count++)
                {
                    if (field.Columns > 1)
                    {
                        sb.Append("<div class=\"column" + count + "\">");
                    }
                    int startindex = 1;
                    int endcount = fieldOptionCollection.Count;
                    if (field.Columns > 1) {
                        // Options are split across the columns in order, earlier columns taking
                        // the larger share. For 5 options in two columns the first column shows
                        // 1 to 3 and the second shows 4 to 5.
                        // With one column all options go in a single pass.
                        int perColumn = (fieldOptionCollection.Count + field.Columns - 1) / field.Columns;
                        // With 2 options in 3 columns, perColumn is 1, so column 3 starts at 3 and
                        // ends at 2 and writes an empty div.
                        startindex = ((count - 1) * perColumn) + 1;
                        endcount = Math.Min(count * perColumn, fieldOptionCollection.Count);
                    }
                    for (int option = startindex; option <= endcount; option++)
                    {
                        // option is 1-based, so the collection is read at option - 1.
                        string optionText = fieldOptionCollection[option - 1].FieldOptionValue;
                        string optionValue = fieldOptionCollection[option - 1].Id.ToString(CultureInfo.InvariantCulture);
                        // Option ids are ct1_ plus the field id and the option id, for example
                        // ct1_42_7. The shared name rdbGrp42 makes all of the inputs a single
                        // group.
                        string optionId = "ct1_" + fieldValue.Id.ToString(CultureInfo.InvariantCulture) + "_" + fieldOptionCollection[option - 1].Id.ToString(CultureInfo.InvariantCulture);
                        // Only the first option of the whole list is pre-checked, so the group
                        // starts with a choice selected unless it has no options.
                        if (option == 1)
                        {
                            sb.Append("<input type='radio' id='" + optionId + "' name='rdbGrp" + fieldValue.Id.ToString(CultureInfo.InvariantCulture) + "' class='radio' checked=\"checked\" value='" + optionValue + "'/>");
                        }
                        else
                        {
                            sb.Append("<input type='radio' id='" + optionId + "' name='rdbGrp" + fieldValue.Id.ToString(CultureInfo.InvariantCulture) + "' class='radio' value='" + optionValue + "'/>");
                        }
                        sb.Append("<label for='" + optionId + "' class='choice'>" + optionText + "</label>");
                    }
                    if (field.Columns > 1)
                    {
                        sb.Append("</div>");
                    }
                }
                sb.Append("</div>");
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    // The mapping points to the rbn_ wrapper, not to any single radio input.
                    sbFields.Append(fieldValue.Id + ":rbn_" + fieldValue.Id + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":rbn_" + fieldValue.Id + ":" + (int)fieldValue.FieldType);
                }
                // The closing tags follow the opening order in reverse: the twoColumn wrapper,
                // then the level-1 wrapper.
                if (field.Columns == 2)
                {
                    sb.Append("</div>");
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add checkbox list to lightweight html
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">depth of ndoe</param>
        /// <param name="listId">Unique id of lighweight html</param>
        /// <param name="isRequired">Required or not</param>
        /// <param name="pageId">Page id of page</param>
        /// <returns>Empty string</returns>
        private string AddCheckBoxList(Field field, int level, string listId, out bool isRequired, string pageId)
        {
            isRequired = false;
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                // Unlike the radio list, a check box list carries the form node's required flag
                // and gets a required check.
                isRequired = field.IsRequired;
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                if (field.Columns == 2)
                {
                    sb.Append("<div class=\"twoColumn module\">");
                }

                VerticalPlatform.Core.Data.Collections.FieldOptionCollection fieldOptionCollection = _fieldService.GetFieldOptions(field.Id);
                // The chk_ wrapper id is used both in the mapping and as the validator target, so
                // the validator is given the group rather than any single box.
                string siblingControlIdValue = "chk_" + fieldValue.Id.ToString(CultureInfo.InvariantCulture);
                sb.Append("<div id='" + siblingControlIdValue + "'>");
                for (int count = 1; count <= field.Columns; count++)
                {
                    if (field.Columns > 1)
                    {
                        sb.Append("<div class=\"column" + count + "\">");
                    }
                    int startindex = 1;
                    int endcount = fieldOptionCollection.Count;
                    if (field.Columns > 1) {
                        // The split matches the radio list: 4 options in 2 columns gives perColumn
                        // 2, so column 1 shows options 1 to 2 and column 2 shows 3 to 4.
                        int perColumn = (fieldOptionCollection.Count + field.Columns - 1) / field.Columns;
                        startindex = ((count - 1) * perColumn) + 1;
                        endcount = Math.Min(count * perColumn, fieldOptionCollection.Count);
                    }
                    for (int option = startindex; option <= endcount; option++)
                    {
                        // Each box id is ctl_ plus the field id and the option id. Unlike the
                        // radios, no box starts checked.
                        string optionId = "ctl_" + fieldValue.Id + "_" + fieldOptionCollection[option - 1].Id;
                        string optionText = fieldOptionCollection[option - 1].FieldOptionValue;
                        string optionValue = fieldOptionCollection[option - 1].Id.ToString(CultureInfo.InvariantCulture);
                        sb.Append("<input id='" + optionId + "' type='checkbox' value='" + optionValue + "' class='checkbox' />");
                        sb.Append("<label for='" + optionId + "' class='choice'>" + optionText + "</label>");
                    }
                    if (field.Columns > 1)
                    {
                        sb.Append("</div>");
                    }
                }
                sb.Append("</div>");
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    sbFields.Append(fieldValue.Id + ":chk_" + fieldValue.Id + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":chk_" + fieldValue.Id + ":" + (int)fieldValue.FieldType);
                }
                // The validator is added after the mapping entry. Since each writes to a different
                // builder, the order makes no difference to the output.
                AddValidators(fieldValue, siblingControlIdValue, listId, pageId, field);
                if (field.Columns == 2)
                {
                    sb.Append("</div>");
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add html node as p in lightweight element
        /// </summary>
        /// <param name="field">Field object</param>
        /// <returns>Empty string</returns>
        private string AddHtml(Field field)
        {
            // HTML text gets a list item of its own with line feeds removed. Carriage returns are
            // left in place.
            sb.Append("<li class=\"paragraph module\">");
            sb.Append("<p>" + field.FieldText.Replace("\n", string.Empty) + "</p>");
            sb.Append("</li>");
            return string.Empty;
        }
        /// <summary>
        /// Method to add break node to lightweight element
        /// </summary>
        /// <param name="field">Field object</param>
        /// <returns>Empty string</returns>
        private string AddBreak(Field field)
        {
            // A break is a list item with an optional h3 title and an optional paragraph; with
            // neither, it is an empty sectionBreak item.
            sb.Append("<li class=\"sectionBreak module\">");
            if (!String.IsNullOrEmpty(field.FieldTitle))
            {
                sb.Append("<h3>" + field.FieldTitle + "</h3>");
            }
            if (!String.IsNullOrEmpty(field.FieldText))
            {
                sb.Append("<p>");
                sb.Append(field.FieldText);
                sb.Append("</p>");
            }
            sb.Append("</li>");
            return string.Empty;
        }

        /// <summary>
        /// Method to add Checkbox node to lightweight element
        /// </summary>
        /// <param name="field">Field object</param>
        /// <returns>Contro id of node</returns>
        private string AddCheckBox(Field field)
        {
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                // A single check box gets chk_ plus its stored id and a label already tied to it,
                // so it needs no label linking. It is never marked required and has no validator.
                string controlId = "chk_" + fieldValue.Id;
                string attribute = string.Empty;
                if (!String.IsNullOrEmpty(field.CssClass))
                {
                    attribute = "class='" + field.CssClass + "' ";
                }
                // No level-1 wrapper is added here, unlike the other input writers.
                sb.Append("<input type=\"checkbox\" id='" + controlId + "' " + attribute + "></input >");
                sb.Append("<label for='" + controlId + "'>" + field.FieldText + "</label>");
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    sbFields.Append(fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                return controlId;
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add datetimepicker node to lightweight element
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of node from pagenode</param>
        /// <param name="listId">Unique id of lightweight html</param>
        /// <param name="isRequired">Required status of control</param>
        /// <param name="pageId">Id of page</param>
        /// <returns>Lightweight html of datetime picker</returns>
        private string AddDatePicker(Field field, int level, string listId, out bool isRequired, string pageId)
        {
            isRequired = false;
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                isRequired = field.IsRequired;
                // The control id follows the text box pattern, ctl_ plus the stored id.
                string controlId = "ctl_" + fieldValue.Id;
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                string attribute = string.Empty;
                if (!String.IsNullOrEmpty(field.CssClass))
                {
                    attribute = "class=\"" + field.CssClass + "\" ";
                }
                // The date picker is a plain text input. The widget is attached later by the
                // script collected in sbDatePickerScript.
                sb.Append("<input id=\"" + controlId + "\" type=\"text\" " + attribute + " />");
                // MaxLength is read here as a number of years back, not a character limit. The
                // default is 10. A value of "100" gives a range from 100 years before the current
                // year to one year after it, and non-numeric text keeps 10.
                int dobLength = 10;
                int maxLength = 0;
                if (!String.IsNullOrEmpty(field.MaxLength) && Int32.TryParse(field.MaxLength, out maxLength))
                {
                    dobLength = maxLength;
                }
                int todayYear = DateTime.Today.Year + 1;
                int minYear = DateTime.Today.Year - dobLength;
                // The year range is passed to VP.Login.RegisterDatePicker along with the control
                // id; the call runs when AddPages emits the script block.
                sbDatePickerScript.Append("VP.Login.RegisterDatePicker('" + controlId + "'," + minYear + "," + todayYear + ");");
                AddValidators(fieldValue, controlId, listId, pageId, field);
                if (string.IsNullOrEmpty(sbFields.ToString()))
                {
                    sbFields.Append(fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                else
                {
                    sbFields.Append("," + fieldValue.Id + ":" + controlId + ":" + (int)fieldValue.FieldType);
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
                return controlId;
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add button node to  light weight html
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="level">Depth of nof from pagenode</param>
        /// <param name="pageId">Id of page</param>
        /// <returns>Empty string</returns>
        private string AddButton(Field field, int level, string pageId)
        {
            VerticalPlatform.Core.Data.Entities.Field fieldValue = _fieldService.GetField(field.Id);
            if (fieldValue != null)
            {
                // At level 1 the button gets its own inputElements wrapper, as inputs do.
                if (level == 1)
                {
                    sb.Append("<div class=\"inputElements module\">");
                }
                // A button with no predefined id, or with one outside 9 to 12, writes at most the
                // level-1 wrapper.
                if (fieldValue.PredefinedFieldId.HasValue)
                {
                    if (fieldValue.PredefinedFieldId.Value == 10)//cancel
                    {
                        // Predefined id 10 closes the dialog. It takes its text from the form node
                        // and has no id.
                        sb.Append("<input type=\"button\" value=\"" + field.FieldText + "\" class=\"" + field.CssClass + "\" onclick=\"VP.Login.HideDialog();\" /> ");
                    }
                    else
                    {
                        // Other buttons take their text from the stored record and get the id
                        // btn_<pageId>_<fieldId>, for example btn_p_1_5, so the same button on two
                        // pages gets two ids.
                        string value = fieldValue.FieldText;
                        string cssClass = field.CssClass;
                        string id = "btn_" + pageId + "_" + fieldValue.Id;
                        if (fieldValue.PredefinedFieldId.Value == 9)
                        {
                            // Id 9 calls VP.Login.Register with the page id, 11 calls NextPage and
                            // 12 calls PreviousPage. Each onclick returns the call's result.
                            sb.Append("<input id=\"" + id + "\" type=\"button\" value=\"" + value + "\" class=\"" + cssClass + "\" onclick=\"return VP.Login.Register('" + pageId + "');\" /> ");
                        }
                        else if (fieldValue.PredefinedFieldId.Value == 11)
                        {
                            sb.Append("<input id=\"" + id + "\" type=\"button\" value=\"" + value + "\" class=\"" + cssClass + "\" onclick=\"return VP.Login.NextPage('" + pageId + "');\" /> ");
                        }
                        else if (fieldValue.PredefinedFieldId.Value == 12)
                        {
                            sb.Append("<input id=\"" + id + "\" type=\"button\" name=\"Previous\" value=\"" + value + "\" class=\"" + cssClass + "\" onclick=\"return VP.Login.PreviousPage('" + pageId + "');\" /> ");
                        }
                    }
                }
                if (level == 1)
                {
                    sb.Append("</div>");
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Method to add validations.
        /// </summary>
        /// <param name="field">Field object</param>
        /// <param name="targetControlId">Control id</param>
        /// <param name="listId">List id</param>
        /// <param name="pageId">Page id</param>
        /// <param name="f">Field object</param>
        private void AddValidators(VerticalPlatform.Core.Data.Entities.Field field, string targetControlId, string listId, string pageId, Field f)
        {
            // The required and pattern flags come from the form node f, while the switch uses the
            // stored record's type. The flags are held as the JavaScript literals true and false
            // so they can drop straight into the call text.
            string enableRequired = "false";
            if (f.IsRequired)
            {
                enableRequired = "true";
            }
            string enableRegex = "false";
            if (!String.IsNullOrEmpty(f.RegularExpression))
            {
                enableRegex = "true";
            }
            // The call arguments, in order, are: type number, control id, list id, required flag,
            // required message, pattern flag, pattern, pattern message and page id. A disabled
            // check is passed false and empty strings.
            switch (field.FieldType)
            {
                case VerticalPlatform.Core.Data.Entities.FieldType.TextBox:
                case VerticalPlatform.Core.Data.Entities.FieldType.TextArea:
                case VerticalPlatform.Core.Data.Entities.FieldType.DatePicker:
                    if (enableRequired == "true" && enableRegex == "true")
                    {
                        // Messages pass through JavaScriptStringEncode, while the pattern only has
                        // its backslashes doubled. For example, ^\d+$ appears in the script as
                        // '^\\d+$' and reaches the call as ^\d+$.
                        sbClientScript.Append("isValid = VP.Login.ValidateField(" + (int)field.FieldType + ",'" + targetControlId + "','" + listId + "'," + enableRequired + ",'" + HttpUtility.JavaScriptStringEncode(f.RequiredErrorMessage) + "'," + enableRegex + ",'" + f.RegularExpression.Replace(@"\", @"\\") + "','" + HttpUtility.JavaScriptStringEncode(f.RegularExpressionMessage) + "','" + pageId + "') && isValid;");
                    }
                    else if (enableRequired == "true")
                    {
                        sbClientScript.Append("isValid = VP.Login.ValidateField(" + (int)field.FieldType + ",'" + targetControlId + "','" + listId + "'," + enableRequired + ",'" + HttpUtility.JavaScriptStringEncode(f.RequiredErrorMessage) + "',false,'','','" + pageId + "') && isValid;");
                    }
                    else if (enableRegex == "true")
                    {
                        sbClientScript.Append("isValid = VP.Login.ValidateField(" + (int)field.FieldType + ",'" + targetControlId + "','" + listId + "',false,''," + enableRegex + ",'" + f.RegularExpression.Replace(@"\", @"\\") + "','" + HttpUtility.JavaScriptStringEncode(f.RegularExpressionMessage) + "','" + pageId + "') && isValid;");
                    }
                    break;
                case VerticalPlatform.Core.Data.Entities.FieldType.DropDownList:
                case VerticalPlatform.Core.Data.Entities.FieldType.CheckBoxList:
                    // Drop-downs and check box lists only take a required check. Other types, such
                    // as radios and single check boxes, add nothing here.
                    if (enableRequired == "true")
                    {
                        sbClientScript.Append("isValid = VP.Login.ValidateField(" + (int)field.FieldType + ",'" + targetControlId + "','" + listId + "'," + enableRequired + ",'" + HttpUtility.JavaScriptStringEncode(f.RequiredErrorMessage) + "',false,'','','" + pageId + "') && isValid;");
                    }
                    break;
            }
        }
    }
}
