/*
 * Builds a tab strip: each child module goes into its own panel under phTabContent, and at
 * prerender a tab header link is written into phTab for each non-empty module. AddControl records
 * module panels in _tabContentControls and their client ids in _contentIds, while AddPlaceholder
 * records only client ids. RemoveEmptyModulesAndSetTabTitles pairs ChildModules with
 * _tabContentControls by position, so modules must be added in ChildModules order. OnPreRender
 * applies the vertical layout and quote settings, builds the headers and queues one client script
 * per instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using VerticalPlatform.Core.Helpers;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Containers.TabContainer
{
    public partial class TabContainer : ContainerBase
    {
        private List<LiteralControl> _tabTitleControls = new List<LiteralControl>();
        /// <summary>
        /// Module panels in AddControl order; placeholder panels are never added here, so positions
        /// line up with modules only.
        /// </summary>
        private List<Panel> _tabContentControls = new List<Panel>();
        /// <summary>
        /// Holds the client id of each tab content panel, and of placeholder panels too.
        /// </summary>
        private List<string> _contentIds = new List<string>();
        private string _quoteText;
        private bool _isVerticleHeader;

        protected override void AddControl(ModuleBase control)
        {
            string id = control.ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            Panel childPanel = new Panel();
            // The "tab-" prefix plus the instance id gives each module panel its own server id,
            // for example "tab-42".
            childPanel.ID = "tab-" + id;
            base.AddControl(childPanel, control);
            phTabContent.Controls.Add(childPanel);

            _tabContentControls.Add(childPanel);
            _contentIds.Add(childPanel.ClientID);
        }

     

        protected override void AddPlaceholder(PlaceHolder placeHolder)
        {
            Panel childPanel = new Panel();
            // Placeholder panels use a "tabs-" prefix with the placeholder's client id, which
            // keeps them apart from the "tab-" module panels.
            childPanel.ID = "tabs-" + placeHolder.ClientID;
            childPanel.Controls.Add(placeHolder);
            phTabContent.Controls.Add(childPanel);
            _contentIds.Add(childPanel.ClientID);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // This must be set before RemoveEmptyModulesAndSetTabTitles runs, because the quote is
            // shown only with a vertical header.
            _isVerticleHeader = GetBooleanSetting("ShowVerticalTabHeader", false);
            if (_isVerticleHeader)
            {
                tabHeaderList.Attributes.Add("class", "tabHeaderListVerticle");
                tabContentList.Attributes.Add("class", "tabContentList");
            }

            _quoteText = GetSettingValue("TabContainerHeaderQuote", string.Empty);

            RemoveEmptyModulesAndSetTabTitles();

            // Only the exact string "True" turns on persisting the selected tab.
            bool isMultiTabContainerSelected = GetSetting("ContainerPersistSelecteItem", "False") == "True";

            string containerInstanceId = "TabContainer" + ModuleInstanceId.ToString();
            // For instance 7 this gives window.tab7 = new VP.TabContainer(7,'…',
            // false);tab7.Initialize();, where the last argument is the lower-cased persist flag.
            string jsCode = "window.tab"+ ModuleInstanceId.ToString()+" = new VP.TabContainer(" + ModuleInstanceId.ToString() + ",'" + contentPane.ClientID + "', " + isMultiTabContainerSelected.ToString().ToLowerInvariant() + ");tab" + ModuleInstanceId.ToString() + ".Initialize();";
            SiteContext.Current.PageScripts.Add(containerInstanceId, jsCode);
        }

        private void RemoveEmptyModulesAndSetTabTitles()
        {
            // The quote label is hidden unless the header is vertical and the quote text is
            // non-empty.
            ltlTabQuote.Visible = false;
            if (_isVerticleHeader && !string.IsNullOrEmpty(_quoteText))
            {
                ltlTabQuote.Visible = true;
                ltlTabQuote.Text = _quoteText;
            }


            int index = 0;

            // index follows ChildModules order and must advance for empty modules too, to stay
            // aligned with the panel list.
            foreach (ModuleBase childModule in ChildModules)
            {
                if (childModule.IsEmpty)
                {
                    // Removes the panel at the same position, and no header is written for this
                    // module.
                    phTabContent.Controls.Remove(_tabContentControls[index]);
                    index++;
                    continue;
                }
                
                using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                {
                    using (HtmlTextWriter writer = new HtmlTextWriter(stringWriter))
                    {
                        // Maximum length passed to StringHelper.Truncate for every tab title.
                        int maxTabTitleLength = 25;

                        if (!string.IsNullOrWhiteSpace(childModule.TitleLinkUrl))
                        {
                            writer.AddAttribute(
                                HtmlTextWriterAttribute.Class,
                                childModule.ModuleInstanceInformation.Definition.Name);
                        }

                        writer.RenderBeginTag(HtmlTextWriterTag.Li);

                        writer.AddAttribute(
                            HtmlTextWriterAttribute.Id,
                            childModule.ModuleInstanceId.ToString(CultureInfo.InvariantCulture));
                        
                        // The id, href and optional padding are queued before RenderBeginTag(A),
                        // so they land on the anchor, not the li; for the second module the href
                        // is "#" plus the client id of _tabContentControls[1].
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, "#" + _tabContentControls[index].ClientID);

                        if (!string.IsNullOrWhiteSpace(childModule.TitleLinkUrl))
                        {
                            writer.AddStyleAttribute(HtmlTextWriterStyle.Padding, "0");
                        }

                        string label = string.Empty;
                        // A page property keyed "{instanceId}.TabTitle", for example
                        // "42.TabTitle", overrides the module title when present and non-empty.
                        string customTabTitle = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", childModule.ModuleInstanceId, "TabTitle");
                        if(SiteContext.Current.Properties.ContainsKey(customTabTitle) && !string.IsNullOrEmpty(SiteContext.Current.Properties[customTabTitle].ToString()))
                        {
                            label = SiteContext.Current.Properties[customTabTitle].ToString();
                        }
                        else
                        {
                            label = childModule.Title;
                        }
                        
                        writer.RenderBeginTag(HtmlTextWriterTag.A);

                        // With a title link URL, the title becomes a nested anchor to that URL
                        // inside the tab anchor.
                        if (!string.IsNullOrWhiteSpace(childModule.TitleLinkUrl))
                        {
                            writer.AddAttribute(HtmlTextWriterAttribute.Href, childModule.TitleLinkUrl);
                            writer.RenderBeginTag(HtmlTextWriterTag.A);
                            writer.WriteEncodedText(StringHelper.Truncate(label, maxTabTitleLength));
                            writer.RenderEndTag();
                        }
                        else
                        {
                            writer.WriteEncodedText(StringHelper.Truncate(label, maxTabTitleLength));
                        }

                        writer.RenderEndTag();
                        writer.RenderEndTag();

                        // Headers are added to phTab in ChildModules order, skipping empty
                        // modules.
                        phTab.Controls.Add(new LiteralControl(stringWriter.ToString()));
                    }
                }


                index++;
            }
        }
    }
}
