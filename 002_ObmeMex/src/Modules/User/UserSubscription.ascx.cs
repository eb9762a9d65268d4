/*
 * Shows the signed-in user one checkbox group for each checkbox-list field linked to the site's
 * bulk email types, checks the options the user has already enabled, and saves the new choices
 * when the Save button is clicked. OnInit builds these controls on every request, including
 * postbacks, so the checkboxes exist again before posted values are applied; btnSave_Click then
 * finds them by their "sub_{fieldId}_{optionId}" IDs. Saving runs inside a transaction and
 * replaces each field's stored options. It also adds prerequisite field options named by
 * field-to-field mappings. A flag set during that step decides whether an opted-out user is opted
 * back in and added to the site's mailing lists. The page then redirects to its own URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Transactions;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.BulkEmail;
using VerticalPlatform.BulkEmail.Interfaces;
using VerticalPlatform.Core;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Helpers;
using VerticalPlatform.Core.Services;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.User
{
    /// <summary>
    /// ModuleBase supplies SiteId and the IsEmpty contract; IsEmpty here reports what
    /// RenderUserSubscriptionForm decided.
    /// </summary>
    public class UserSubscription : ModuleBase
    {
        private BulkEmailService _bulkEmailService = ServiceFactory.CreateService<BulkEmailService>();
        private FieldService _fieldService = ServiceFactory.CreateService<FieldService>();
        private UserService _userService = ServiceFactory.CreateService<UserService>();

        /// <summary>
        /// Null means the user has not been looked up yet; 0 means no signed-in user.
        /// </summary>
        private int? _userId;
        /// <summary>
        /// Set only by RenderUserSubscriptionForm and read by RenderSelectLinks and IsEmpty.
        /// </summary>
        private bool _isEmpty;
        /// <summary>
        /// Holds the fields in the order they were rendered. ReadUserSubscriptionData walks this
        /// list, so only rendered fields are saved.
        /// </summary>
        private FieldCollection _subscriptionFields;
        /// <summary>
        /// Records each checkbox's starting state by control ID. Dictionary.Add throws on a
        /// repeated key, so each field/option pair must be rendered only once per request.
        /// </summary>
        private Dictionary<string, bool> _checkBoxStatuses = new Dictionary<string, bool>();
        /// <summary>
        /// Set by ChangeSubscriptionPreference when a prerequisite option is applied, and read
        /// afterwards by UpdatePublicUserDetails.
        /// </summary>
        private bool _subscribeUser;
        /// <summary>
        /// The user's stored field data, loaded on the first IsSelected call and reused for every
        /// later option.
        /// </summary>
        private PublicUserFieldInformationCollection _userFieldInformationList;

        protected PlaceHolder phSelect;
        protected PlaceHolder phContent;
        protected Button btnSave;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        /// <summary>
        /// A non-positive ID from SecurityManager is stored as 0, so callers only need to test
        /// UserId &gt; 0.
        /// </summary>
        private int UserId
        {
            get
            {
                if (_userId == null)
                {
                    SecurityManager securityManager = new SecurityManager();
                    if (securityManager.UserId > 0)
                        _userId = securityManager.UserId;
                    else
                        _userId = 0;
                }
                return _userId.Value;
            }
        }

        private FieldCollection SubscriptionFields
        {
            get
            {
                if (_subscriptionFields == null)
                    _subscriptionFields = new FieldCollection();
                return _subscriptionFields;
            }
        }

        private PublicUserFieldInformationCollection UserFieldInformationList
        {
            get
            {
                if (_userFieldInformationList == null)
                {
                    // One service call per request, no matter how many options IsSelected checks.
                    _userFieldInformationList = _userService.GetPublicUserFieldInformation(UserId);
                }
                return _userFieldInformationList;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Anonymous users get no controls, and btnSave_Click makes the same check before
            // saving.
            if (UserId > 0)
            {
                // Must run before RenderSelectLinks, which reads the _isEmpty value set here.
                RenderUserSubscriptionForm();
                RenderSelectLinks();
            }
        }

        private void RenderUserSubscriptionForm()
        {
            // Render the form fields
            _isEmpty = true;

            phContent.Controls.Clear();
            // A field can appear once for each bulk email type that uses it, so the rows are
            // deduplicated next.
            BulkEmailTypeFieldCollection allBulkEmailFieldInfo = _bulkEmailService.GetBulkEmailTypeFieldsForTheSite(SiteId);
            BulkEmailTypeFieldCollection bulkEmailFieldInfo = new BulkEmailTypeFieldCollection();
            // Keeps the first row for each FieldId. For example, rows with FieldIds 5, 7, 5 become
            // 5, 7.
            foreach (BulkEmailTypeField bulkEmailTypeField in allBulkEmailFieldInfo)
            {
                bool fieldExist = false;
                foreach (BulkEmailTypeField field in bulkEmailFieldInfo)
                {
                    if (bulkEmailTypeField.FieldId == field.FieldId)
                    {
                        fieldExist = true;
                        break;
                    }
                }
                if (!fieldExist)
                {
                    bulkEmailFieldInfo.Add(bulkEmailTypeField);
                }
            }

            // _isEmpty becomes false whenever any distinct field exists, even if none of them
            // turns out to be a checkbox list; in that case an empty list is emitted.
            if (bulkEmailFieldInfo.Count > 0)
            {
                phContent.Controls.Clear();
                phContent.Controls.Add(new LiteralControl("<div class='formHolder leftLabel'>"));
                phContent.Controls.Add(new LiteralControl("<ul class='formList'>"));
                foreach (BulkEmailTypeField bulkEmailTypeField in bulkEmailFieldInfo)
                {
                    // Fields that do not resolve or are not CheckBoxList type are skipped without
                    // output.
                    Field t = _fieldService.GetField(bulkEmailTypeField.FieldId);
                    if (t != null && t.FieldType == FieldType.CheckBoxList)
                    {
                        phContent.Controls.Add(new LiteralControl("<li class='module'>"));

                        // Label of the checkbox
                        phContent.Controls.Add(new LiteralControl("<label class='fieldName'>"));
                        phContent.Controls.Add(new LiteralControl(t.FieldText));
                        phContent.Controls.Add(new LiteralControl("</label>"));

                        // Prompt of the checkbox
                        phContent.Controls.Add(new LiteralControl("<div class='description'>"));
                        phContent.Controls.Add(new LiteralControl(t.FieldDescription));
                        phContent.Controls.Add(new LiteralControl("</div>"));

                        // Adding the field here ties the later save to exactly the fields that
                        // were shown.
                        SubscriptionFields.Add(t);

                        // Render the checkbox list
                        RenderCheckBoxList(t);

                        phContent.Controls.Add(new LiteralControl("</li>"));
                    }
                }
                phContent.Controls.Add(new LiteralControl("</ul>"));
                phContent.Controls.Add(new LiteralControl("</div>"));
                _isEmpty = false;
            }
        }

        private void RenderSelectLinks()
        {
            // Select/deselect all links

            if (!_isEmpty)
            {
                // Builds the link markup as a string and adds it as one literal. The anchors carry
                // only class names, with no href or handler set here.
                System.IO.StringWriter writer = new System.IO.StringWriter(CultureInfo.CurrentCulture);
                HtmlTextWriter textWriter = new HtmlTextWriter(writer);

                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectLink");
                textWriter.RenderBeginTag(HtmlTextWriterTag.Div);

                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectAll");
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);
                textWriter.Write("SELECT ALL");
                textWriter.RenderEndTag();

                textWriter.AddAttribute(HtmlTextWriterAttribute.Class, "selectNone");
                textWriter.RenderBeginTag(HtmlTextWriterTag.A);
                textWriter.Write("SELECT NONE");
                textWriter.RenderEndTag();

                textWriter.RenderEndTag();

                phSelect.Controls.Add(new LiteralControl(writer.ToString()));

                textWriter.Dispose();
                writer.Dispose();
            }
        }

        /// <summary>
        /// Returns true only when the user's stored data has an entry for this field and, inside
        /// it, an Enabled entry for this option. A missing field or option gives false.
        /// </summary>
        private bool IsSelected(Field field, FieldOption option)
        {
            bool selected = false;

            PublicUserFieldInformation userFieldInfo = UserFieldInformationList.FirstOrDefault(f => f.UserField.FieldId == field.Id);

            if (userFieldInfo != null)
            {
                PublicUserFieldOption publicFieldOption = userFieldInfo.UserFieldOptions.FirstOrDefault(o => o.FieldOptionId == option.Id);
                if (publicFieldOption != null && publicFieldOption.Enabled)
                {
                    selected = true;
                }
            }
            return selected;
        }

        /// <summary>
        /// Lays out one field's options as checkboxes split across two column panels inside an
        /// "inputElements" container.
        /// </summary>
        private void RenderCheckBoxList(Field field)
        {
            // Render the list
            Panel container = new Panel();
            container.CssClass = "inputElements";
            // Get the list of options associated with this field
            Collection<FieldOption> options = _fieldService.GetFieldOptions(field.Id);

            // Split the option list into two halves for layout purposes
            int halfCount = (options.Count + 1) / 2;

            // Render the two halves
            Panel column1 = new Panel();
            column1.CssClass = "column1";
            Panel column2 = new Panel();
            column2.CssClass = "column2";

            // Render the options
            foreach (FieldOption option in options)
            {
                // Create the list item
                CheckBox item = new CheckBox();
                // ReadUserSubscriptionData rebuilds this exact ID to find the checkbox, so both
                // formats must stay in step.
                string controlId = string.Format(CultureInfo.InvariantCulture, "sub_{0}_{1}", field.Id, option.Id);
                item.ID = controlId;
                item.InputAttributes.Add("value", option.Id.ToString(CultureInfo.InvariantCulture));
                item.InputAttributes.Add("class", "checkbox");
                item.Text = option.FieldOptionValue;
                
                // Select item based on user selection
                if (IsSelected(field, option))
                {
                    _checkBoxStatuses.Add(controlId, true);
                    item.Checked = true;
                }
                else
                {
                    _checkBoxStatuses.Add(controlId, false);
                    item.Attributes.Remove("checked");
                }

                item.LabelAttributes.Add("class", "choice");
                // The checkbox is moved into a column panel just below. Adding a control to a
                // second Controls collection removes it from the first, so it ends up only in its
                // column.
                phContent.Controls.Add(item);

                // Fills column1 until it holds halfCount items, then sends the rest to column2.
                if (column1.Controls.Count < halfCount)
                {
                    column1.Controls.Add(item);
                }
                else
                {
                    column2.Controls.Add(item);
                }
            }

            container.Controls.Add(column1);
            container.Controls.Add(column2);

            phContent.Controls.Add(container);
        }

        /// <summary>
        /// Builds one entry per rendered field. Each entry is marked Enabled and IsFieldOption and
        /// carries only the checked options. A field with nothing checked still gets an entry, with
        /// an empty option list.
        /// </summary>
        private PublicUserFieldInformationCollection ReadUserSubscriptionData()
        {
            PublicUserFieldInformationCollection userFieldInfoCollection = new PublicUserFieldInformationCollection();
            foreach (Field field in SubscriptionFields)
            {
                PublicUserFieldInformation userFieldInformation = new PublicUserFieldInformation();
                PublicUserField publicUserField = new PublicUserField();
                publicUserField.FieldId = field.Id;
                publicUserField.PublicUserId = UserId;
                publicUserField.Enabled = true;
                publicUserField.IsFieldOption = true;
                userFieldInformation.UserField = publicUserField;

                // Options are fetched again here. An option added since rendering has no checkbox,
                // so FindControl returns null and it is skipped.
                Collection<FieldOption> fieldOptions = _fieldService.GetFieldOptions(field.Id);
                foreach (FieldOption option in fieldOptions)
                {
                    CheckBox checkbox = FindControl("sub_" + field.Id.ToString(CultureInfo.InvariantCulture) + "_" + option.Id.ToString(CultureInfo.InvariantCulture)) as CheckBox;
                    if (checkbox != null && checkbox.Checked)
                    {
                        PublicUserFieldOption userFieldOption = new PublicUserFieldOption();
                        userFieldOption.FieldOptionId = option.Id;
                        userFieldOption.Enabled = true;
                        // Holds the field ID for now. SavePublicUserFieldInformation overwrites it
                        // with the stored record's Id before saving.
                        userFieldOption.PublicUserFieldId = field.Id;

                        userFieldInformation.UserFieldOptions.Add(userFieldOption);
                    }
                }
                userFieldInfoCollection.Add(userFieldInformation);
            }
            return userFieldInfoCollection;
        }

        /// <summary>
        /// Postback handler. The checkboxes were rebuilt in OnInit, so their Checked values reflect
        /// the submitted form.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (UserId > 0)
            {
                // Save the user subscription user field information
                PublicUserFieldInformationCollection userFieldInfoCollection = ReadUserSubscriptionData();
                SavePublicUserFieldInformation(userFieldInfoCollection);
            }
        }

        /// <summary>
        /// A null collection skips every write but still redirects.
        /// </summary>
        public void SavePublicUserFieldInformation(PublicUserFieldInformationCollection publicUserFieldInformationCollection)
        {
            if (publicUserFieldInformationCollection != null)
            {
                // If any call throws before Complete, disposing the scope without completing rolls
                // the transaction back.
                using (TransactionScope transactionScope = new TransactionScope())
                {
                    foreach (PublicUserFieldInformation userFieldInfo in publicUserFieldInformationCollection)
                    {
                        if (userFieldInfo.UserField != null)
                        {
                            // Looking up the existing record by user and field lets the save reuse
                            // its Id instead of creating another record for the same pair.
                            PublicUserField userField = _userService.GetPublicUserField(userFieldInfo.UserField.PublicUserId, userFieldInfo.UserField.FieldId);

                            if (userField != null)
                            {
                                userFieldInfo.UserField.Id = userField.Id;
                            }

                            // The option calls below key on UserField.Id, so they rely on it
                            // naming the stored record after this save.
                            _userService.SavePublicUserField(userFieldInfo.UserField);

                            if (userFieldInfo.UserFieldOptions != null)
                            {
                                // Disabling already select value
                                foreach (PublicUserFieldOption currentOption in _userService.GetPublicUserFieldOptions(userFieldInfo.UserField.Id))
                                {
                                    // Keep selected value in collection
                                    if (!currentOption.Enabled && userFieldInfo.UserFieldOptions.FirstOrDefault(x => x.FieldOptionId == currentOption.FieldOptionId) == null)
                                    {
                                        currentOption.Id = 0;
                                        currentOption.Enabled = true;
                                        userFieldInfo.UserFieldOptions.Add(currentOption);
                                    }
                                }
                                // Delete all the selected option
                                _userService.DeletePublicUserFieldOptionByPublicUserFieldId(userFieldInfo.UserField.Id);

                                // Save values to database
                                foreach (PublicUserFieldOption option in userFieldInfo.UserFieldOptions)
                                {
                                    // Links each option to the stored record's Id, replacing the
                                    // field ID set in ReadUserSubscriptionData.
                                    option.PublicUserFieldId = userFieldInfo.UserField.Id;
                                    _userService.SavePublicUserFieldOption(option);
                                }
                            }
                            // Called for each field inside the transaction, so its writes commit
                            // or roll back with the options.
                            ChangeSubscriptionPreference(userFieldInfo);
                        }
                    }

                    transactionScope.Complete();
                }

                // Update the public user opt-in/out status
                UpdatePublicUserDetails();
            }

            // Refresh the page
            Page.Response.Redirect(Request.RawUrl);
        }

        /// <summary>
        /// Acts only when at least one option is enabled. For each mapping whose destination is
        /// this field and which names both a prerequisite field and a prerequisite option, it makes
        /// sure the user has that field record and that option stored. It sets _subscribeUser even
        /// when both already existed.
        /// </summary>
        private void ChangeSubscriptionPreference(PublicUserFieldInformation userFieldInfo)
        {
            // If the user subscribed to something then check the field association
            if (userFieldInfo.UserFieldOptions.Count(x => x.Enabled) > 0)
            {
                FieldToFieldCollection fieldMappings = _fieldService.GetFieldToFieldMappingByDestinationField(userFieldInfo.UserField.FieldId);
                foreach (FieldToField fieldMapping in fieldMappings)
                {
                    // Prerequisite field value for the subscription preference (ex: United State of America as Location)
                    if (fieldMapping.PrerequisiteFieldId.HasValue)
                    {
                        // Location field with value U.S.A
                        if (fieldMapping.PrerequisiteFieldOptionId.HasValue)
                        {
                            // Check if the field to field mapping exist for the user
                            PublicUserField mappedPublicUserField = _userService.GetPublicUserField(userFieldInfo.UserField.PublicUserId, fieldMapping.PrerequisiteFieldId.Value);
                            
                            // Mapping doesn't exist, create new mapping
                            if (mappedPublicUserField == null)
                            {
                                mappedPublicUserField = new PublicUserField();
                                mappedPublicUserField.FieldId = fieldMapping.PrerequisiteFieldId.Value;
                                mappedPublicUserField.IsFieldOption = true;
                                mappedPublicUserField.PublicUserId = userFieldInfo.UserField.PublicUserId;
                                // Saved before its Id is used to look up and attach the
                                // prerequisite option.
                                _userService.SavePublicUserField(mappedPublicUserField);
                            }

                            // Check if the mapped option is already selected ex: U.S.A
                            PublicUserFieldOption mappedPublicUserFieldOption = _userService.GetPublicUserFieldOptions(mappedPublicUserField.Id).FirstOrDefault(x => x.FieldOptionId == fieldMapping.PrerequisiteFieldOptionId.Value);
                            if (mappedPublicUserFieldOption == null)
                            {
                                // Option not selected so add it
                                mappedPublicUserFieldOption = new PublicUserFieldOption();
                                mappedPublicUserFieldOption.PublicUserFieldId = mappedPublicUserField.Id;
                                mappedPublicUserFieldOption.FieldOptionId = fieldMapping.PrerequisiteFieldOptionId.Value;
                                _userService.SavePublicUserFieldOption(mappedPublicUserFieldOption);
                            }

                            _subscribeUser = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless _subscribeUser was set and the user is currently opted out. It
        /// clears the opt-out, then asks the provider of every mailing list on the user's site to
        /// subscribe the user's address.
        /// </summary>
        private void UpdatePublicUserDetails()
        {
            if (_subscribeUser)
            {
                PublicUser user = _userService.GetPublicUser(UserId);
                // User was opted-out and will be considered opted-in by this action
                if (user != null && user.EmailOptOut)
                {
                    user.EmailOptOut = false;
                    _userService.SavePublicUser(user);

                    BulkEmailListCollection bulkMailingList = _bulkEmailService.GetBulkEmailLists(user.SiteId);

                    foreach (BulkEmailList mailingListInfo in bulkMailingList)
                    {
                        // The provider is created outside the try block, so a failure here is not
                        // caught by the BulkEmailException handler.
                        IMailingListManager mailListManager = BulkEmailFactory.GetProvider(mailingListInfo.Provider, EmailHelper.GetProviderParameters(mailingListInfo.Provider)).GetMailingListManager();
                        try
                        {
                            // Fetched once per list. Without a profile, the display name sent is
                            // an empty string; with one it is "First Last".
                            PublicUserProfile userProfile = _userService.GetPublicUserProfileByUserId(user.Id);
                            string emailDisplayName = string.Empty;
                            if (userProfile != null)
                            {
                                emailDisplayName = userProfile.FirstName + " " + userProfile.LastName;
                            }
                            // Change user subscription means subscribed the user to the mailing list 
                            mailListManager.ChangeUserSubscription(mailingListInfo.ProviderListId, user.Email, emailDisplayName, true);
                        }
                        catch (BulkEmailException bulkEmailEx)
                        {
                            // A BulkEmailException is logged and the loop moves on to the next
                            // list; other exception types propagate.
                            Log.Error("Change user subscription - " + user.Email + "Failed : " + bulkEmailEx.Message);
                        }
                    }
                }
            }
        }
    }
}
