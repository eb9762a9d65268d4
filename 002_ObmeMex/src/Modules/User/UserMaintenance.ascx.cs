#region Using Directives

using System;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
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
	/// User Maintenance module user control.
	/// </summary>
	public class UserMaintenance : ModuleBase
	{
		protected HtmlGenericControl divUserMaintenance;
		protected Label lblTitle;
		protected Label lblDescription;
		protected HyperLink lnkDeleteSubscriptions;
		protected HyperLink lnkEditSubscriptions;
		protected HyperLink lnkEditUserInformation;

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

            //Register the page script for User Maintenance Module
            string scriptKey = "UserMaintenance" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            // Produces, for instance id 5: var userMaintenance5 = new VP.UserMaintenance('5',
            // '<div client id>', '<tab id>'); inside a document-ready handler.
            StringBuilder scriptBuilder = new StringBuilder();
            scriptBuilder.Append("$(document).ready(function(){");
            scriptBuilder.Append("var userMaintenance" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture) +
                " = new VP.UserMaintenance('" + ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
			// ClientID is used so the script finds the div after ASP.NET renames it inside naming
			// containers.
			scriptBuilder.Append("', '" + divUserMaintenance.ClientID);
			scriptBuilder.Append("', '" + tabContainerInstanceId + "');});");			
			SiteContext.Current.PageScripts.Add(scriptKey, scriptBuilder.ToString());
		}

        /// <summary>
        /// Get the current TabContainer's instanceId
        /// </summary>
        /// <returns>TabContainer InstanceId</returns>
        private int GetTabContainerinstanceId()
        {
            // Falls back to 0 if the container lookup throws ModuleException.
            int tabContainerInstanceId = 0;
            try
            {
                // A parent that is not a TabContainer leaves the instance id at 0.
                TabContainer tabContainer = Parent.NamingContainer as TabContainer;
                if (tabContainer != null)
                {
                    tabContainerInstanceId = tabContainer.ModuleInstanceId;
                }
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
