/*
 * Shows and edits the signed-in public user's profile: login email and password, contact details,
 * nickname, and a set of site-defined custom fields built at run time. OnInit binds the countries,
 * fills the fixed boxes and builds the custom-field controls, so that on postback the same
 * controls exist before the click handlers read them. btnSaveFields_Click reads each rendered
 * field back by its control ID and turns it into a record in _userFieldsToSave. SaveUserFields
 * passes those records to SavePublicUserFieldInformation, which writes them in one transaction,
 * re-enables or disables dependent field options and may resubscribe the user to bulk email lists.
 * Every handler writes its client messages into _sbStartUpScript, and OnPreRender emits that
 * script once.
 */
namespace ObmeMex.Modules.User
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Transactions;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    using VerticalPlatform.BulkEmail;
    using VerticalPlatform.BulkEmail.Interfaces;
    using VerticalPlatform.Core;
    using VerticalPlatform.Core.Data;
    using VerticalPlatform.Core.Data.Collections;
    using VerticalPlatform.Core.Data.CompositeEntities;
    using VerticalPlatform.Core.Data.Entities;
    using VerticalPlatform.Core.Helpers;
    using VerticalPlatform.Core.Services;
    using MelraDex.Web;
    using MelraDex.Web.UI;

    /// <summary>
    /// One instance serves one request, so the lists and flags below start empty on each postback
    /// and are refilled by OnInit before any click handler runs.
    /// </summary>
    public class UserProfile : ModuleBase
    {
        /// <summary>
        /// Set in OnInit only for an authenticated visitor, otherwise it stays 0. Every handler and
        /// the nickname check script use it as the user's id.
        /// </summary>
        private int _publicUserId;
        UserService _userService = ServiceFactory.CreateService<UserService>();
        FieldService _fieldService = ServiceFactory.CreateService<FieldService>();
        BulkEmailService _bulkEmailService = ServiceFactory.CreateService<BulkEmailService>();
        /// <summary>
        /// Collects JavaScript during the request: tab selection, the "other" box toggles and the
        /// handler result messages. Handlers run before OnPreRender, so their messages are part of
        /// the emitted script.
        /// </summary>
        private StringBuilder _sbStartUpScript = new StringBuilder();
        /// <summary>
        /// Filled by SetUserFieldData, one entry for each field read back in btnSaveFields_Click.
        /// SaveUserFields then stamps the user id on every entry.
        /// </summary>
        private PublicUserFieldInformationCollection _userFieldsToSave = new PublicUserFieldInformationCollection();
        /// <summary>
        /// Holds each field for which a control was rendered. The save handler loops over this list
        /// only, so RichText fields and fields linked to bulk email types are never read back or
        /// saved.
        /// </summary>
        private List<Field> _fields = new List<Field>();
        /// <summary>
        /// Becomes true only when EnableDisableSubscriptions re-enables at least one dependent
        /// option. UpdatePublicUserDetails checks it before touching the opt-out flag.
        /// </summary>
        private bool _subscribeUser;
        SecurityManager _securityManager = new SecurityManager();
        /// <summary>
        /// The user's saved custom-field values, loaded in ShowCustomFields before the controls are
        /// built so that GetSavedUserFieldValue can prefill them.
        /// </summary>
        private PublicUserFieldInformationCollection _userInformationCollection;

        protected HtmlGenericControl divUserProfile;
        /// <summary>
        /// Made visible in place of l when the visitor is not authenticated.
        /// </summary>
        protected HtmlGenericControl nl;
        protected HtmlGenericControl l;
        protected TextBox txtEmail;
        protected TextBox txtOldPassword;
        protected TextBox txtNewPassword;
        protected TextBox txtConfirmPassword;
        protected Button btnChangeLogin;
        protected TextBox txtFirstName;
        protected TextBox txtLastName;
        protected TextBox txtInstitution;
        protected TextBox txtAddressLine1;
        protected TextBox txtAddressLine2;
        protected TextBox txtCity;
        protected TextBox txtState;
        protected TextBox txtPostal;
        protected DropDownList ddlCountry;
        protected TextBox phoneNumberTextBox;
        protected Button btnUpdateContactInfo;
        protected TextBox txtNickname;
        protected Button btnSetNickname;
        /// <summary>
        /// Receives all custom-field markup and controls built by ShowCustomFields and the Add
        /// methods.
        /// </summary>
        protected PlaceHolder phField;
        protected HyperLink lnkLeadForm;

        /// <summary>
        /// Sets up page level logic.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (_securityManager.IsAuthenticated)
            {
                // The countries are bound before LoadUserDetails so that the saved country id can
                // be chosen as ddlCountry.SelectedValue.
                CountryCollection countries = this._userService.GetEnabledCountries();

                this.ddlCountry.DataTextField = "Name";
                this.ddlCountry.DataValueField = "Id";
                this.ddlCountry.DataSource = countries;
                this.ddlCountry.DataBind();

                this._publicUserId = _securityManager.UserId;
                // Fills the fixed boxes on every request, including postbacks. The posted values
                // are applied afterwards, so the handlers still see what the user typed.
                LoadUserDetails(this._publicUserId);
                // Built in OnInit so the dynamic controls exist before view state and posted data
                // are loaded. This lets FindControl return the submitted values and lets the
                // created Set Fields button's Click event fire.
                this.ShowCustomFields();
            }
            else
            {
                // Anonymous visitors get no data and no custom fields, and _publicUserId stays 0.
                this.l.Visible = false;
                this.nl.Visible = true;
            }
        }

        public UserProfile() : base() { }

		/// <summary>
		/// Registers client-side validation and sets up the lead form link.
		/// </summary>
		/// <param name="e">Event Args</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            // The validator's return value decides whether the postback goes ahead, because an
            // onclick that returns false cancels the submit. ClientIDs are passed so the script
            // can find the rendered inputs.
            string sbLogin = "return VP.UserProfile.ValidateLogin('" + this.txtEmail.ClientID + "','" + this.txtOldPassword.ClientID + "','" + this.txtNewPassword.ClientID + "','" + this.txtConfirmPassword.ClientID + "');";

            this.btnChangeLogin.Attributes.Add("onclick", sbLogin);

            // The user id is passed so the client check can tell the user's own nickname apart
            // from those of others. It is 0 for an anonymous visitor.
            this.btnSetNickname.Attributes.Add("onclick", string.Concat("return VP.UserProfile.CheckNickname('", this.txtNickname.ClientID, "','", this._publicUserId.ToString(), "');"));
            string sbPhone = "return VP.UserProfile.ValidateContactInfo('" + this.txtFirstName.ClientID + "','" + this.txtLastName.ClientID + "','" + this.txtInstitution.ClientID + "','" + this.txtAddressLine1.ClientID + "','" + this.txtCity.ClientID + "','" + this.txtState.ClientID + "','" + this.txtPostal.ClientID + "','" + this.ddlCountry.ClientID + "','" + this.phoneNumberTextBox.ClientID + "');";

			this.btnUpdateContactInfo.Attributes.Add("onclick", sbPhone);
            	
            // Together with the next line, copying the new password and pasting into the confirm
            // box are both blocked, so the confirmation must be typed by hand.
            this.txtNewPassword.Attributes.Add("oncopy", "return false");
            this.txtConfirmPassword.Attributes.Add("onpaste", "return false");

            // The lead form link is shown only when the query string has ltid. cids and catid are
            // optional and default to an empty string and 0. A non-numeric catid or ltid makes
            // int.Parse throw a FormatException.
            if (!string.IsNullOrEmpty(this.Request.QueryString["ltid"]))
            {
                string cids = string.Empty;
                int catid = 0;
                int ltid = 0;

                if (!string.IsNullOrEmpty(this.Request.QueryString["cids"]))
                {
                    cids = this.Request.QueryString["cids"];
                }

                if (!string.IsNullOrEmpty(this.Request.QueryString["catid"]))
                {
                    catid = int.Parse(this.Request.QueryString["catid"], CultureInfo.InvariantCulture);
                }

                if (!string.IsNullOrEmpty(this.Request.QueryString["ltid"]))
                {
                    ltid = int.Parse(this.Request.QueryString["ltid"], CultureInfo.InvariantCulture);
                }

                // For example, ?ltid=3&catid=17&cids=5,6 gives GetLeadFormUrl(3, "5,6", 17, "").
                string redirectUrl = UrlBuilder.GetLeadFormUrl(ltid, cids, catid, string.Empty);
                this.lnkLeadForm.NavigateUrl = redirectUrl;
            }
            else
            {
                this.lnkLeadForm.Visible = false;
            }
		}

        /// <summary>
        /// Checks  whether UpdateProfile tab has to be activated only update profile tab is active else the default tab is Update Login Information.
        /// </summary>
        /// <param name="e"> Event args.</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // The upti query key asks for the update profile tab. For module instance 42 the
            // script runs selectUserTab(42) one second after the document is ready.
            if (!string.IsNullOrEmpty(this.Request.QueryString["upti"]))
            {
                int moduleId = this.ModuleInstanceId;

                // call the java script method which will refresh the tab and make update profile tab active
                string strScript = "$(document).ready(function() {var time = setTimeout('selectUserTab(" + moduleId.ToString() + ")', 1000);});";
                this._sbStartUpScript.Append(strScript);
            }


            // Registers only when some script was queued. Only the first registration under the
            // "UserProfile" key is kept, and later script under the same key is dropped.
            if (this._sbStartUpScript.Length > 0)
            {
                string key = "UserProfile";
                if(!SiteContext.Current.PageScripts.ContainsKey(key))
                    SiteContext.Current.PageScripts.Add(key, this._sbStartUpScript.ToString());
            }
        }

        /// <summary>
        /// Builds the custom-field section. It writes the section header, one list item per
        /// renderable field and a Set Fields button. Nothing is added when no fields are found.
        /// </summary>
        private void ShowCustomFields()
        {
            // The fields come from the ProfileUserFields module setting. When that setting yields
            // none, every user field of the site is used instead.
            FieldCollection fieldCollection = GetEnabledFieldsInModule();
            
            if (fieldCollection.Count == 0)
            {
                fieldCollection = this._fieldService.GetUserFields(this.SiteId, FieldType.All);
            }

            // Loaded before any control is built, because each Add method prefills its control
            // from this collection.
            this._userInformationCollection = this._userService.GetPublicUserFieldInformation(this._publicUserId);

            if (fieldCollection.Count > 0)
            {
                phField.Controls.Add(new LiteralControl("<ul class=\"formList\">"));
                phField.Controls.Add(new LiteralControl("<li class=\"sectionBreak module\">"));
                phField.Controls.Add(new LiteralControl("<h3>Fields</h3>"));
                phField.Controls.Add(new LiteralControl("<p>Custom Fields</p>"));
                phField.Controls.Add(new LiteralControl("</li>"));

                // Fields tied to a bulk email type are left out, so this form never edits them.
                BulkEmailTypeFieldCollection bulkEmailTypeFieldCollection = ServiceFactory.CreateService<BulkEmailService>().GetBulkEmailTypeFieldsForTheSite(this.SiteId);

                foreach (Field field in fieldCollection)
                {
                    // A field is rendered only when it is enabled and no bulk email type field has
                    // its id. A disabled field, or field 9 when a bulk email type field has
                    // FieldId 9, is skipped.
                    if (field.Enabled && bulkEmailTypeFieldCollection.Count(b => b.FieldId == field.Id) == 0)
                    {
                        switch (field.FieldType)
                        {
                            // RichText and any type not listed are skipped. They are not added to
                            // _fields, so the save handler ignores them too.
                            case FieldType.RichText:
                                continue;
                            case FieldType.SingleLine:
                            case FieldType.MultiLine:
                                this.AddTextBox(field);
                                break;
                            case FieldType.DropDownList:
                                this.AddDropDownList(field);
                                break;
                            case FieldType.RadioButton:
                                this.AddRadioButtonList(field);
                                break;
                            case FieldType.CheckBox:
                                this.AddCheckBoxList(field);
                                break;
                            case FieldType.CheckBoxSingle:
                                this.AddCheckBox(field);
                                break;
                            default:
                                break;
                        }
                    }
                }
                phField.Controls.Add(new LiteralControl("<li class=\"module buttons\">"));
                phField.Controls.Add(new LiteralControl("<div class=\"inputElements\">"));
                
                // Created again on every request with the same ID, so on postback ASP.NET can
                // match the posted button to this instance and raise its Click.
                Button btnSaveFields = new Button();
                
                btnSaveFields.ID = "btnSaveFields";
                btnSaveFields.Text = "Set Fields";
                btnSaveFields.CssClass = "button setFields";
                btnSaveFields.Click += new EventHandler(this.btnSaveFields_Click);

                phField.Controls.Add(btnSaveFields);
                phField.Controls.Add(new LiteralControl("</div></li>"));
            }
        }

        /// <summary>
        /// Turns the comma-separated ProfileUserFields setting into fields, keeping their order.
        /// For "12, 7,,x" it looks up 12 and 7 (int.TryParse allows the leading space), skips the
        /// empty item and "x", and drops any id with no field.
        /// </summary>
        private FieldCollection GetEnabledFieldsInModule()
        {
            FieldCollection fieldCollection = new FieldCollection();

            string[] fieldIds = GetSetting("ProfileUserFields", string.Empty).Split(',');

            foreach (string fieldId in fieldIds)
            {
                int fieldIdValue;
                if (!string.IsNullOrEmpty(fieldId) && int.TryParse(fieldId, out fieldIdValue))
                {
                    Field field = this._fieldService.GetFieldById(fieldIdValue);
                    if (field != null)
                    {
                        fieldCollection.Add(field);
                    }
                }
            }

            return fieldCollection;
        }

        /// <summary>
        /// Reads back every rendered field by the ID scheme the Add methods use. That is "ctl_{id}"
        /// for text boxes and drop-downs, "chk_{id}" for a single checkbox and
        /// "ctl_{id}_{optionId}" for each radio button or checkbox option. It then saves them all
        /// at once.
        /// </summary>
        protected void btnSaveFields_Click(object sender, EventArgs e)
        {
            if (_fields.Count > 0)
            {
                for (int i = 0; i < _fields.Count; i++)
                {
                    #region TextBox
                    if (_fields[i].FieldType == FieldType.SingleLine || _fields[i].FieldType == FieldType.MultiLine)
                    {
                        // A missing control makes the as-cast return null, and such a field is
                        // skipped without an entry.
                        TextBox txt = this.FindControl("ctl_" + _fields[i].Id.ToString()) as TextBox;
                        if (txt != null)
                        {
                            SetUserFieldData(txt.Text, _fields[i]);
                        }
                    }
                    #endregion
                    #region CheckBoxSingle
                    if (_fields[i].FieldType == FieldType.CheckBoxSingle)
                    {
                        CheckBox chk = this.FindControl("chk_" + _fields[i].Id.ToString()) as CheckBox;
                        if (chk != null)
                        {
                            SetUserFieldData(chk.Checked.ToString(CultureInfo.InvariantCulture), _fields[i]);
                        }
                    }
                    #endregion
                    #region DropDownList
                    if (_fields[i].FieldType == FieldType.DropDownList)
                    {
                        DropDownList ddl = this.FindControl("ctl_" + _fields[i].Id.ToString()) as DropDownList;
                        if (ddl != null)
                        {
                            SetUserFieldData(ddl.SelectedValue, _fields[i]);
                        }
                    }
                    #endregion
                    #region RadioButton
                    // Keeps only the first checked option. If no radio button is checked, the
                    // field gets no entry and its saved value stays as it was.
                    if (_fields[i].FieldType == FieldType.RadioButton)
                    {
                        FieldOptionCollection fieldOption = this._fieldService.GetFieldOptions(_fields[i].Id);
                        foreach (FieldOption option in fieldOption)
                        {
                            RadioButton rad = this.FindControl("ctl_" + _fields[i].Id.ToString() + "_" + option.Id.ToString()) as RadioButton;

                            if (rad != null)
                            {
                                if (rad.Checked)
                                {
                                    this.SetUserFieldData(option.Id.ToString(CultureInfo.InvariantCulture), _fields[i]);
                                    break;
                                }
                            }
                        }
                    }
                    #endregion
                    #region CheckBoxList
                    // Joins the checked option ids in option order. With options 3, 5 and 9 and
                    // boxes 3 and 9 checked, it gives "3,9". With none checked it passes "", which
                    // still produces an entry with no options.
                    if (_fields[i].FieldType == FieldType.CheckBox)
                    {
                        FieldOptionCollection fieldOptionCollection = this._fieldService.GetFieldOptions(_fields[i].Id);
                        StringBuilder optionIds = new StringBuilder();

                        for (int j = 0; j < fieldOptionCollection.Count; j++)
                        {
                            CheckBox chk = this.FindControl("ctl_" + _fields[i].Id.ToString() + "_" + fieldOptionCollection[j].Id.ToString()) as CheckBox;
                            if (chk != null)
                            {
                                if (chk.Checked)
                                {
                                    if (!string.IsNullOrEmpty(optionIds.ToString()))
                                    {
                                        optionIds.Append(",");
                                    }

                                    optionIds.Append(fieldOptionCollection[j].Id.ToString(CultureInfo.InvariantCulture));
                                }
                            }
                        }

                        SetUserFieldData(optionIds.ToString(), _fields[i]);
                    }
                    #endregion
                }

                // Called once after all fields are collected, so the whole form is stored
                // together.
                SaveUserFields();
            }
        }

        /// <summary>
        /// Sets the current user id on every collected entry, since SetUserFieldData leaves it
        /// unset. When there is nothing to save, no write and no redirect happen. A DataException
        /// is logged and not rethrown.
        /// </summary>
        private void SaveUserFields()
        {
            foreach (PublicUserFieldInformation publicUserField in _userFieldsToSave)
            {
                publicUserField.UserField.PublicUserId = this._publicUserId;
            }

            try
            {
                if (_userFieldsToSave.Count > 0)
                {
                    SavePublicUserFieldInformation(_userFieldsToSave);
                }
            }
            catch (DataException ex)
            {
                Log.Error("Failed to save user field information from lead page.");
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Builds one save entry for a field from its posted text. Text fields store the text as
        /// FieldValue. Option fields store one option row per comma-separated id and are flagged
        /// IsFieldOption. A single checkbox stores "true" or "false".
        /// </summary>
        private void SetUserFieldData(string text, Field field)
        {
            PublicUserFieldInformation publicUserField = new PublicUserFieldInformation();
            PublicUserFieldOptionCollection userFieldOptions = new PublicUserFieldOptionCollection();
            PublicUserField pubicUserField = new PublicUserField();
            pubicUserField.FieldId = field.Id;

            #region TextBox
            if (field.FieldType == FieldType.SingleLine || field.FieldType == FieldType.MultiLine)
            {
                pubicUserField.FieldValue = text;
            }
            #endregion
            #region DropDownList or CheckBoxList or RadioButtonList
            if (field.FieldType == FieldType.DropDownList
                  || field.FieldType == FieldType.CheckBox
                  || field.FieldType == FieldType.RadioButton)
            {
                // Empty text, such as the "Select" item of a drop-down, adds no option rows. The
                // entry is still flagged as an option field, so saving clears any options stored
                // before.
                if (!string.IsNullOrEmpty(text))
                {
                    foreach (string optionId in text.Split(','))
                    {
                        if (field.FieldType == FieldType.DropDownList)
                        {
                            FieldOption fieldOption = this._fieldService.GetFieldOption(Convert.ToInt32(optionId));
                            // The match ignores case and surrounding spaces, so " Other " counts.
                            // In that case the text typed in the companion box "ctl_txt_{id}" is
                            // kept as FieldValue next to the option row.
                            if (fieldOption != null && (fieldOption.FieldOptionValue.Trim().ToLower() == "other"))
                            {
                                TextBox txtOther = this.FindControl("ctl_txt_" + field.Id) as TextBox;

                                if (txtOther != null)
                                {
                                    pubicUserField.FieldValue = txtOther.Text;
                                }
                            }
                        }

                        PublicUserFieldOption userFieldOption = new PublicUserFieldOption();
                        userFieldOption.FieldOptionId = int.Parse(optionId, CultureInfo.InvariantCulture);
                        userFieldOption.Enabled = true;

                        userFieldOptions.Add(userFieldOption);
                    }
                }

                pubicUserField.IsFieldOption = true;
            }
            #endregion
            #region CheckBoxSingle
            if (field.FieldType == FieldType.CheckBoxSingle)
            {
                bool checkValue = false;
                if (bool.TryParse(text, out checkValue))
                {
                    // bool.ToString gives "True" or "False", so the value is stored lowercased as
                    // "true" or "false". Text that does not parse leaves FieldValue unset.
                    pubicUserField.FieldValue = text.ToLowerInvariant();
                }
            }
            #endregion

            pubicUserField.Enabled = true;

            publicUserField.UserField = pubicUserField;
            // The entry always carries an option list, even if it is empty.
            // SavePublicUserFieldInformation therefore deletes and rewrites the option rows for
            // every entry it saves.
            publicUserField.UserFieldOptions.AddRange(userFieldOptions);
            _userFieldsToSave.Add(publicUserField);
        }

        private void AddLabel(string text)
        {
            // Writes the label as raw markup directly into phField, ahead of the control it
            // describes.
            phField.Controls.Add(new LiteralControl("<label class=\"description\">" + text + "</label>"));
        }

        /// <summary>
        /// Returns the saved value of a field as the controls expect it. Text fields give their
        /// FieldValue. Option fields give their option ids joined by commas, so options 4 and 8
        /// become "4,8". It returns "" when nothing is saved.
        /// </summary>
        private string GetSavedUserFieldValue(Field field)
        {
            if (_userInformationCollection != null)
            {
                foreach (PublicUserFieldInformation userInformation in _userInformationCollection)
                {
                    if (userInformation.UserField != null && userInformation.UserField.FieldId == field.Id)
                    {
                        // If the first matching record is an option field with a null option list,
                        // the loop goes on to later records for the same field.
                        if (userInformation.UserField.IsFieldOption)
                        {
                            if (userInformation.UserFieldOptions != null)
                            {
                                StringBuilder optionIds = new StringBuilder();

                                for (int i = 0; i < userInformation.UserFieldOptions.Count; i++)
                                {
                                    if (i != 0)
                                    {
                                        optionIds.Append(",");
                                    }

                                    optionIds.Append(userInformation.UserFieldOptions[i].FieldOptionId.ToString(CultureInfo.InvariantCulture));
                                }

                                return optionIds.ToString();
                            }
                        }
                        else
                        {
                            return userInformation.UserField.FieldValue;
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Renders a text box, multi-line for MultiLine fields, prefilled with the saved value. It
        /// records the field so the save handler reads it back.
        /// </summary>
        private void AddTextBox(Field field)
        {
            phField.Controls.Add(new LiteralControl("<li class=\"module\">"));
            this.AddLabel(field.FieldText);
            phField.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));

            TextBox txt = new TextBox();

            txt.CssClass = "medium";

            if (field.FieldType == FieldType.MultiLine)
            {
                txt.TextMode = TextBoxMode.MultiLine;
            }

            // Must match the "ctl_" lookup in btnSaveFields_Click.
            txt.ID = "ctl_" + field.Id.ToString();
            txt.Text = GetSavedUserFieldValue(field);

            phField.Controls.Add(txt);
            phField.Controls.Add(new LiteralControl("</div></li>"));

            _fields.Add(field);
        }

        /// <summary>
        /// Renders a drop-down of the field's options with a leading "Select" item whose value is
        /// empty. AppendDataBoundItems keeps that item in front of the bound options. When an
        /// "other" option exists, it also renders a companion text box whose visibility is driven
        /// by client script.
        /// </summary>
        private void AddDropDownList(Field field)
        {
            TextBox txtOther = null;
            string fieldOptionValue = string.Empty;

            phField.Controls.Add(new LiteralControl("<li class=\"module\">"));
            this.AddLabel(field.FieldText);
            phField.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
                

            DropDownList ddl = new DropDownList();

            ddl.CssClass = "large";
            ddl.ID = "ctl_" + field.Id;
            ddl.AppendDataBoundItems = true;
            ddl.Items.Add(new ListItem("Select", string.Empty));


            FieldOptionCollection fieldOption = this._fieldService.GetFieldOptions(field.Id);

            ddl.DataTextField = "FieldOptionValue";
            ddl.DataValueField = "Id";
            ddl.DataSource = fieldOption;
            ddl.DataBind();


            fieldOptionValue = GetSavedUserFieldValue(field);
            // An empty saved value selects the "Select" item. Otherwise the saved option id is
            // selected.
            ddl.SelectedValue = fieldOptionValue;

            // Added to the tree before its ClientID is read below, so the id written into the
            // scripts carries the full naming-container prefix.
            phField.Controls.Add(ddl);
               
                    
            // Check for options and create text box
            if (fieldOption.Where(fo => fo.FieldOptionValue.Trim().ToLower() == "other").Any())
            {
                txtOther = new TextBox();

                txtOther.CssClass = "large compliment";

                txtOther.ID = "ctl_txt_" + field.Id;

                phField.Controls.Add(txtOther);
                _sbStartUpScript.Append("VP.UserProfile.ShowHideOtherOptionCompliment('" + ddl.ClientID + "','" + txtOther.ClientID + "');");
                _sbStartUpScript.Append("$('#" + ddl.ClientID + "').change(function() {VP.UserProfile.ShowHideOtherOptionCompliment('" + ddl.ClientID + "','" + txtOther.ClientID + "');});");
            }

            // The saved option is fetched to see whether it is the "other" option. If it is, the
            // box is refilled with the text stored in the field's FieldValue.
            FieldOption selectedFieldOption = null;
            if (!string.IsNullOrEmpty(fieldOptionValue))
            {
                selectedFieldOption = this._fieldService.GetFieldOption(Convert.ToInt32(fieldOptionValue));
            }

            if (selectedFieldOption != null && (selectedFieldOption.FieldOptionValue.Trim().ToLower() == "other") && txtOther != null) 
            {
                PublicUserField currentFieldValue = _userInformationCollection.FirstOrDefault(uic => uic.UserField.FieldId == field.Id).UserField;
                txtOther.Text = currentFieldValue.FieldValue;
            }

            phField.Controls.Add(new LiteralControl("</div></li>"));

            _fields.Add(field);
        }

        /// <summary>
        /// Renders one radio button per option under the shared group name "grp{id}". For field 7
        /// with options 21 and 22, the IDs are ctl_7_21 and ctl_7_22. The saved option is checked,
        /// or the first option when none matches, so a rendered radio field always posts a choice.
        /// </summary>
        private void AddRadioButtonList(Field field)
        {           
            phField.Controls.Add(new LiteralControl("<li class=\"module\">"));
            this.AddLabel(field.FieldText);
            phField.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));
       

            bool selected = false;
            RadioButton defaultRad = null;
            string userFieldValue = GetSavedUserFieldValue(field);

            FieldOptionCollection fieldOption = this._fieldService.GetFieldOptions(field.Id);

            for (int i = 0; i < fieldOption.Count; i++)
            {
                RadioButton rad = new RadioButton();

                rad.ID = "ctl_" + field.Id.ToString() + "_" + fieldOption[i].Id.ToString();
                rad.GroupName = "grp" + field.Id.ToString();
                rad.Text = fieldOption[i].FieldOptionValue;
                rad.LabelAttributes.Add("class", "choice");

                if (i == 0)
                {
                    defaultRad = rad;
                }

                if (userFieldValue == fieldOption[i].Id.ToString(CultureInfo.InvariantCulture))
                {
                    rad.Checked = true;
                    selected = true;
                }

                phField.Controls.Add(rad);
            }

            if (!selected && defaultRad != null)
            {
                defaultRad.Checked = true;
            }

            phField.Controls.Add(new LiteralControl("</div></li>"));

            _fields.Add(field);
        }

        /// <summary>
        /// Renders one checkbox per option. Each option whose id appears in the saved comma list is
        /// checked, so a saved "21,23" checks ctl_{id}_21 and ctl_{id}_23.
        /// </summary>
        private void AddCheckBoxList(Field field)
        {
            phField.Controls.Add(new LiteralControl("<li class=\"module\">"));
            this.AddLabel(field.FieldText);
            phField.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));

            string[] userFieldValues = null;
            string userFieldValue = GetSavedUserFieldValue(field);

            if (!string.IsNullOrEmpty(userFieldValue))
            {
                userFieldValues = userFieldValue.Split(",".ToCharArray());
            }

            FieldOptionCollection fieldOption = this._fieldService.GetFieldOptions(field.Id);

            for (int i = 0; i < fieldOption.Count; i++)
            {
                CheckBox chk = new CheckBox();
                chk.ID = "ctl_" + field.Id.ToString() + "_" + fieldOption[i].Id.ToString();
                chk.Text = fieldOption[i].FieldOptionValue;
                chk.InputAttributes.Add("value", fieldOption[i].Id.ToString(CultureInfo.InvariantCulture));
                chk.InputAttributes.Add("class", "checkbox");
                chk.LabelAttributes.Add("class", "choice");

                if (userFieldValues != null)
                {
                    // The match is on exact id strings, so "2" does not match a saved "21".
                    if (userFieldValues.Contains(fieldOption[i].Id.ToString(CultureInfo.InvariantCulture)))
                    {
                        chk.Checked = true;
                    }
                }

                phField.Controls.Add(chk);
            }

            phField.Controls.Add(new LiteralControl("</div></li>"));

            _fields.Add(field);
        }

        /// <summary>
        /// Renders a single yes/no checkbox with the "chk_" prefix that the save handler looks up.
        /// An empty or non-boolean saved value leaves it unchecked.
        /// </summary>
        private void AddCheckBox(Field field)
        {
            phField.Controls.Add(new LiteralControl("<li class=\"module\">"));
            this.AddLabel(field.FieldText);
            phField.Controls.Add(new LiteralControl("<div class=\"inputElements module\">"));

            CheckBox chk = new CheckBox();

            chk.ID = "chk_" + field.Id.ToString();
            chk.Text = field.FieldText;
            chk.CssClass = "checkbox";

            bool checkValue = false;
            bool.TryParse(GetSavedUserFieldValue(field), out checkValue);
            chk.Checked = checkValue;
            chk.LabelAttributes.Add("class", "choice");

            phField.Controls.Add(chk);
            phField.Controls.Add(new LiteralControl("</div></li>"));

            _fields.Add(field);
        }

        /// <summary>
		/// Loads the details of the user.
		/// </summary>
		/// <param name="userId"></param>
		private void LoadUserDetails(int userId)
		{
            // Fills the email, contact and nickname boxes from three separate lookups. A box keeps
            // its markup default when its record is missing.
            PublicUser user = this._userService.GetPublicUser(userId);

            if (user != null)
            {
                this.txtEmail.Text = user.Email;
            }

			PublicUserProfile userProfile = this._userService.GetUserProfile(userId);

			if (userProfile != null)
			{
                this.txtFirstName.Text = userProfile.FirstName;
                this.txtLastName.Text = userProfile.LastName;
                // The country id string must match one of the Id values bound in OnInit.
                this.ddlCountry.SelectedValue = userProfile.CountryId.ToString();
                this.txtAddressLine1.Text = userProfile.AddressLine1;
                this.txtAddressLine2.Text = userProfile.AddressLine2;
                this.txtCity.Text = userProfile.City;
                this.txtState.Text = userProfile.State;
                this.txtPostal.Text = userProfile.PostalCode;
                this.txtInstitution.Text = userProfile.Company;
                phoneNumberTextBox.Text = userProfile.PhoneNumber;
                this.ddlCountry.SelectedValue = userProfile.CountryId.ToString();
			}

            PublicUserNickname nickName = this._userService.GetPublicUserNicknameByPublicUserId(userId);

            if (nickName != null)
            {
                this.txtNickname.Text = nickName.Nickname;
            }
		}

        /// <summary>
        /// Updates the login email and, optionally, the password. The request goes ahead when the
        /// hashed old password matches the stored hash and a new password is given, or when both
        /// password boxes are empty. Any other case only queues the "Incorrect Old Password."
        /// message.
        /// </summary>
        protected void btnChangeLogin_Click(object sender, EventArgs e)
        {
            if (_securityManager.IsAuthenticated)
            {
                PublicUserLogin publicUserLogin = this._userService.GetPublicUserLoginByPublicUserId(_publicUserId);
                PublicUser publicUser = this._userService.GetPublicUser(_publicUserId);
                if (publicUserLogin != null)
                {
                    // For example, old "abc" whose hash equals the stored one with new "Xy1!zz"
                    // passes. Old "abc" with an empty new password fails. Empty old and new
                    // passwords pass with an email-only change.
                    if ((this._userService.HashPassword(this.txtOldPassword.Text) == publicUserLogin.Password && !string.IsNullOrEmpty(this.txtNewPassword.Text))
                        || (string.IsNullOrEmpty(this.txtOldPassword.Text) && string.IsNullOrEmpty(this.txtNewPassword.Text)))
                    {
                        try
                        {
                            // The previous address is kept so the mailing list providers can be
                            // told which subscriber to rename.
                            string oldEmail = publicUser.Email;
                            string newEmail = this.txtEmail.Text.Trim();

                            publicUserLogin.Email = newEmail;
                            publicUser.Email = newEmail;

                            string regEx = ConfigurationManager.AppSettings["UserCreateNewPasswordRegex"];
                            // A new password hash is stored only when an old password was entered
                            // and the new one matches the regex from the
                            // UserCreateNewPasswordRegex app setting. When both password boxes are
                            // empty, the stored password is kept. Otherwise an error message
                            // is queued and the method returns.
                            if (string.IsNullOrEmpty(this.txtOldPassword.Text) && string.IsNullOrEmpty(this.txtNewPassword.Text))
                            {
                                // Only the email changes; the stored password is kept.
                            }
                            else if (_userService.ValidatePasswordRegex(this.txtNewPassword.Text, regEx) && !string.IsNullOrEmpty(this.txtOldPassword.Text))
                            {
                                publicUserLogin.Password = this._userService.HashPassword(this.txtNewPassword.Text);
                            }
                            else
                            {
                                // Returning here skips both saves, so the email change is dropped
                                // along with the rejected password.
                                this._sbStartUpScript.Append("VP.UserProfile.AddSubmitErrorMessage('errLogin','Please enter New Passwordwith at least one letter, capital letter, a number and a special character', false);");
                                return;
                            }

                            // Both records get the same trimmed email. The provider update runs
                            // only after both saves succeed.
                            this._userService.SavePublicUserLogin(publicUserLogin);
                            this._userService.SavePublicUser(publicUser);

                            this.UpdateEmailOnBulkEmailProvider(oldEmail, publicUser);

                            this._sbStartUpScript.Append("VP.UserProfile.AddSubmitErrorMessage('errLogin', 'User data changed successfully.', true);");
                        }
                        catch (DataException ex)
                        {
                            // A DataException during saving shows a failure message and is logged.
                            // The provider update is then skipped.
                            this._sbStartUpScript.Append("VP.UserProfile.AddSubmitErrorMessage('errLogin','Password change failed.', false);");
                            Log.Error(ex);
                        }
                    }
                    else
                    {
                        this._sbStartUpScript.Append("VP.UserProfile.AddSubmitErrorMessage('errLogin','Incorrect Old Password.', false);");
                    }
                }
            }
        }

        /// <summary>
        /// Renames the subscriber on every bulk email list of the user's site, but only when the
        /// email really changed. The comparison is ordinal, so a change of case counts. The name
        /// sent is "First Last" from the profile, or "" when there is no profile.
        /// </summary>
        private void UpdateEmailOnBulkEmailProvider(string oldEmail, PublicUser publicUser)
        {
            if (oldEmail != publicUser.Email)
            {
                PublicUserProfile userProfile = this._userService.GetPublicUserProfileByUserId(publicUser.Id);

                string userName = string.Empty;

                if (userProfile != null)
                {
                    userName = userProfile.FirstName + " " + userProfile.LastName;
                }

                BulkEmailListCollection bulkEmailLists = this._bulkEmailService.GetBulkEmailLists(publicUser.SiteId);

                foreach (BulkEmailList bulkEmailList in bulkEmailLists)
                {
                    IMailingListManager mailingListManager = BulkEmailFactory.GetProvider(bulkEmailList.Provider, EmailHelper.GetProviderParameters(bulkEmailList.Provider)).GetMailingListManager();

                    try
                    {
                        // A provider error is logged for that list and the loop goes on with the
                        // remaining lists.
                        mailingListManager.UpdateSubscriberEmail(bulkEmailList.ProviderListId, oldEmail, publicUser.Email, userName);
                    }
                    catch (BulkEmailException ex)
                    {
                        Log.Error("Email change - " + oldEmail + " => " + publicUser.Email + "Failed : " + ex.Message);
                    }
                }
            }
        }

		protected void btnCancel_Click(object sender, EventArgs e)
		{
			// Leaves the profile page for the site's home page.
			Response.Redirect(UrlBuilder.GetHomePageUrl());
		}

		/// <summary>
		/// Creates the profile when the user has none, then copies every contact box into it and
		/// saves it. The page always redirects to its own URL afterwards, even for an anonymous
		/// visitor or a failed save, so it reloads the stored values.
		/// </summary>
		protected void btnUpdateContactInfoField_Click(object sender, EventArgs e)
		{
            if (_securityManager.IsAuthenticated)
			{
				try
				{
                    PublicUserProfile userProfile = this._userService.GetUserProfile(this._publicUserId);

					if (userProfile == null)
					{
                        userProfile = new PublicUserProfile();
                        userProfile.PublicUserId = this._publicUserId;
						userProfile.Enabled = true;
					}

					userProfile.AddressLine1 = this.txtAddressLine1.Text;
					userProfile.AddressLine2 = this.txtAddressLine2.Text;
					userProfile.City = this.txtCity.Text;
					userProfile.Company = txtInstitution.Text;

                    // The country is set only when one is selected. The current user's country in
                    // the site context is also updated, so the rest of the request sees the new
                    // choice.
                    if (!string.IsNullOrEmpty(this.ddlCountry.SelectedValue))
                    {
						int countryId = int.Parse(this.ddlCountry.SelectedValue, CultureInfo.InvariantCulture);
						userProfile.CountryId = countryId;

                        Country userCountry = this._userService.GetCountry(countryId);
                        if (userCountry != null)
                        {
                            SiteContext.Current.CurrentUser.Country = userCountry;
                        }
                    }

					userProfile.FirstName = this.txtFirstName.Text;
					userProfile.LastName = this.txtLastName.Text;
					userProfile.PostalCode = this.txtPostal.Text;
					userProfile.State = this.txtState.Text;
					userProfile.PhoneNumber = phoneNumberTextBox.Text;

                    this._userService.SavePublicUserProfile(userProfile);

                    // Only a non-empty first name becomes the display name. The authentication
                    // cookie is rewritten with it, and the user info cookie is cleared.
                    if (!string.IsNullOrEmpty(txtFirstName.Text))
                    {
                        _securityManager.DisplayName = txtFirstName.Text;
						
                        _securityManager.UpdateAuthenticatedCookie();
                        _securityManager.ClearUserInfoCookie();
                    }
				}
				catch (DataException ex)
				{
					Log.Error(ex);
				}
			}
            this.Page.Response.Redirect(this.Request.RawUrl);
        }

        /// <summary>
        /// Sets the nick name of the user.
        /// </summary>
        /// <param name="sender"> Button</param>
        /// <param name="e"> Event args.</param>
        protected void btnSetNickname_Click(object sender, EventArgs e)
        {
            if (_securityManager.IsAuthenticated)
            {
                try
                {
                    PublicUserNickname userNickName = this._userService.GetPublicUserNicknameByPublicUserId(this._publicUserId);

                    if (userNickName == null)
                    {
                        userNickName = new PublicUserNickname();
                        userNickName.PublicUserId = this._publicUserId;
                        userNickName.Enabled = true;
                    }

                    if (!string.IsNullOrEmpty(this.txtNickname.Text.Trim()))
                    {
                        userNickName.Nickname = this.txtNickname.Text.Trim();
                        this._userService.SavePublicUserNickname(userNickName);
                    }
                }
                catch (DataException ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Saves the public user field information.
        /// </summary>
        /// <param name="publicUserFieldInformationCollection">Public user field information.</param>
        public void SavePublicUserFieldInformation(PublicUserFieldInformationCollection publicUserFieldInformationCollection)
        {
            if (publicUserFieldInformationCollection != null)
            {
                // Start a transaction to ensure data consistency
                using (TransactionScope scope = new TransactionScope())
                {
                    foreach (PublicUserFieldInformation userFieldInformation in publicUserFieldInformationCollection)
                    {
                        if (userFieldInformation.UserField != null)
                        {

                            // Reusing the stored row's id makes the save update that user's
                            // existing value for the field instead of adding a second row.
                            PublicUserField existingField = this._userService.GetPublicUserField(userFieldInformation.UserField.PublicUserId, userFieldInformation.UserField.FieldId);
                            if (existingField != null)
                            {
                                userFieldInformation.UserField.Id = existingField.Id;
                            }

                        	_userService.SavePublicUserField(userFieldInformation.UserField);

                            if (userFieldInformation.UserFieldOptions != null)
                            {
                                // The old option rows are removed first, so the stored options
                                // equal exactly the submitted ones. An empty list therefore clears
                                // them.
                                this._userService.DeletePublicUserFieldOptionByPublicUserFieldId(userFieldInformation.UserField.Id);

                                foreach (PublicUserFieldOption fieldOption in userFieldInformation.UserFieldOptions)
                                {
                                    fieldOption.PublicUserFieldId = userFieldInformation.UserField.Id;
									_userService.SavePublicUserFieldOption(fieldOption);
                                }
                            }
							// Runs after this entry's options are written, so dependent fields are
							// judged on the new selection.
							EnableDisableSubscriptions(userFieldInformation);
						}
                    }

                    scope.Complete();
                }

				// Runs after the transaction has committed, so the mailing list calls happen
				// outside it.
				UpdatePublicUserDetails();
			}

			this.Page.Response.Redirect(this.Request.RawUrl);
		}

		/// <summary>
		/// Applies only to a user who has opted out of email. For each field that depends on the
		/// saved field, it disables every option the user holds when the prerequisite option was
		/// not submitted. Otherwise it re-enables them.
		/// </summary>
		private void EnableDisableSubscriptions(PublicUserFieldInformation userFieldInfo)
		{
			PublicUser publicUser = this._userService.GetPublicUser(_publicUserId);
			if (publicUser != null && publicUser.EmailOptOut)
			{
				FieldToFieldCollection dependentFields = this._fieldService.GetFieldToFieldMappingByPrerequisiteField(userFieldInfo.UserField.FieldId);
				if (dependentFields.Count > 0)
				{
					foreach (FieldToField fieldMapping in dependentFields)
					{
						PublicUserField publicUserField =
							this._userService.GetPublicUserField(_publicUserId, fieldMapping.DestinationFieldId);

						if (publicUserField != null)
						{
							PublicUserFieldOptionCollection publicUserOptions = this._userService.GetPublicUserFieldOptions(publicUserField.Id);

							// For example, if option 55 of field 10 unlocks field 12 and the user
							// submits field 10 with 55, the disabled options of field 12 are
							// enabled and _subscribeUser is set. An entry with no options, such as
							// a text field, always takes the disabling branch.
							if (userFieldInfo.UserFieldOptions.FirstOrDefault(x => x.FieldOptionId == fieldMapping.PrerequisiteFieldOptionId) == null)
							{
								foreach (PublicUserFieldOption fieldOption in publicUserOptions)
								{
									if (fieldOption.Enabled)
									{
										fieldOption.Enabled = false;
										this._userService.SavePublicUserFieldOption(fieldOption);
									}
								}
							}
							else
							{
								foreach (PublicUserFieldOption fieldOption in publicUserOptions)
								{
									if (!fieldOption.Enabled)
									{
										fieldOption.Enabled = true;
										this._userService.SavePublicUserFieldOption(fieldOption);
										_subscribeUser = true;
									}

								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// When some dependent option was re-enabled, it clears the user's EmailOptOut flag and
		/// subscribes the email to every bulk email list of the site. A user who is no longer opted
		/// out is left as is.
		/// </summary>
		private void UpdatePublicUserDetails()
		{
			if (_subscribeUser)
			{
				PublicUser publicUser = this._userService.GetPublicUser(this._publicUserId);

				if (publicUser != null)
				{
					if (publicUser.EmailOptOut)
					{
						publicUser.EmailOptOut = false;
						this._userService.SavePublicUser(publicUser);
						BulkEmailListCollection bulkEmailLists = this._bulkEmailService.GetBulkEmailLists(publicUser.SiteId);
						
						foreach (BulkEmailList bulkEmailList in bulkEmailLists)
						{
							IMailingListManager mailingListManager = BulkEmailFactory.GetProvider(bulkEmailList.Provider, EmailHelper.GetProviderParameters(bulkEmailList.Provider)).GetMailingListManager();

							try
							{
								// The profile is read inside the loop, so the name "First Last",
								// or "" with no profile, is looked up again for each list.
								PublicUserProfile publicUserProfile = this._userService.GetPublicUserProfileByUserId(publicUser.Id);
								string userName = string.Empty;

								if(publicUserProfile!=null)
								{
									userName = publicUserProfile.FirstName + " " + publicUserProfile.LastName;
								}

								mailingListManager.ChangeUserSubscription(bulkEmailList.ProviderListId, publicUser.Email,userName, true);
							}
							catch (BulkEmailException ex)
							{
								// A provider error affects only that list. The flag has already
								// been cleared and saved, and the remaining lists are still
								// processed.
								Log.Error("Change user subscription - " + publicUser.Email + "Failed : " + ex.Message);
							}
						}
					}
				}
			}
		}
    }
}
