/*
 * Sets up a subscription-deletion control on each load. Three module settings decide which of the
 * newsletter, opt-in and technology checkboxes are visible. Three more settings are copied into
 * the matching hidden fields. Before that, it registers a jQuery ready script, keyed by this
 * module's instance id, that builds VP.DeleteSubscription with the enclosing tab container's
 * instance id and makes the #modalPopup element a modal jqm dialog.
 */
#region Using Directives

using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelraDex.Web.UI;
using VerticalPlatform.Core;
using ObmeMex.Containers.TabContainer;
using System.Globalization;
using MelraDex.Web;

#endregion

namespace ObmeMex.Modules.User
{
	/// <summary>
	/// User Maintenance Delete Subscription module user control.
	/// </summary>
	public class DeleteSubscription : ModuleBase
	{
		/// <summary>
		/// Each checkbox is paired with the hidden field after it, but the checkbox's visibility
		/// and the field's value come from separate settings.
		/// </summary>
		protected CheckBox chkDeleteNewsletter;
		protected HiddenField hdnDeleteNewsletter;
		protected CheckBox chkDeleteOptIn;
		protected HiddenField hdnDeleteOptIn;
		protected CheckBox chkDeleteTechnology;
		protected HiddenField hdnDeleteTechnology;
		
		#region Event Handlers

		/// <summary>
		/// Overriding the OnLoad method.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			//Register module's javascripts
			InitializeScripts();            
            
			//Initialize controls
			bool newsLetter;   
			// TryParse leaves the flag false when the setting is missing, empty or not a boolean,
			// so a checkbox is hidden unless its setting parses as true.
			bool.TryParse(GetSetting("DisplayDeleteNewsletter", string.Empty), out newsLetter);

			bool optIn;           
			bool.TryParse(GetSetting("DisplayDeleteOptin", string.Empty), out optIn);

			bool tech;  
			bool.TryParse(GetSetting("DisplayDeleteTechnology", string.Empty), out tech);
			
			chkDeleteNewsletter.Visible = newsLetter;
			chkDeleteOptIn.Visible = optIn;
			chkDeleteTechnology.Visible = tech;

			// These values are set on every load, postbacks included; an unset setting gives an
			// empty value.
			hdnDeleteNewsletter.Value = GetSetting("NewsletterPrerequisiteFieldId", string.Empty);
			hdnDeleteOptIn.Value = GetSetting("OptinPrerequisiteFieldId", string.Empty);
			hdnDeleteTechnology.Value = GetSetting("TechnologyPrerequisiteFieldId", string.Empty);
		}

		#endregion
		
		#region Helper Methods

		/// <summary>
        /// Initialize javascripts
        /// </summary>
        private void InitializeScripts()
        {          
            //Retrieve the tabcontainer instanceId
            int tabContainerInstanceId = GetTabContainerinstanceId();

            //Register the page script for Delete Subscription Module
            string scriptKey = "DeleteSubscription" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            // For module instance 12 inside tab container 3 the script is
            // $(document).ready(function() {var userMaintenance12 = new
            // VP.DeleteSubscription('3');VP.DeleteSubscription.ModalDialog =
            // $('#modalPopup');VP.DeleteSubscription.ModalDialog.jqm({modal: true});});
            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append("$(document).ready(function() {");
            scriptBuilder.Append("var userMaintenance" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture) +
                " = new VP.DeleteSubscription(");
            scriptBuilder.Append("'" + tabContainerInstanceId + "');");
            scriptBuilder.Append("VP.DeleteSubscription.ModalDialog = $('#modalPopup');");
            scriptBuilder.Append("VP.DeleteSubscription.ModalDialog.jqm(");
            scriptBuilder.Append("{");
            scriptBuilder.Append("modal: true");
			scriptBuilder.Append("});");
			scriptBuilder.Append("});");
			// The key carries the module instance id, so each instance of this module on a page
			// registers under its own key.
			SiteContext.Current.PageScripts.Add(scriptKey, scriptBuilder.ToString());
		}

        /// <summary>
        /// Get the current TabContainer's instanceId
        /// </summary>
        /// <returns>TabContainer InstanceId</returns>
        private int GetTabContainerinstanceId()
        {
            // Stays 0 when no TabContainer is found or when the lookup throws a ModuleException,
            // which is logged instead of propagated.
            int tabContainerInstanceId = 0;
            try
            {
                // Expects the module to sit directly inside a TabContainer; a different parent type
                // leaves the id at 0.
                TabContainer tabContainer = Parent.NamingContainer as TabContainer;
                if (tabContainer != null)
                    tabContainerInstanceId = tabContainer.ModuleInstanceId;
            }
            catch (ModuleException ex)
            {
                Log.Error(ex);
            }

            return tabContainerInstanceId;
        }

		#endregion
	}
}
