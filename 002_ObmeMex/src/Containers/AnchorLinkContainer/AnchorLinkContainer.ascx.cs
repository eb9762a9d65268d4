/*
 * Puts each child module in its own anchored section and builds in-page navigation links to those
 * sections. AddControl wraps each module in a Panel and records the panel's client id in
 * _contentIds. At prerender, AddNavLinks walks ChildModules, removes the sections of empty modules
 * and writes a list-item link for each remaining module into AnchorLinkParentContainer. A client
 * script is then queued under a key that is unique to this container instance. Links are matched
 * to sections by position, so ChildModules order must match the order of AddControl calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using MelraDex.Web;
using MelraDex.Web.UI;
using ObmeMex.Modules.ProductDetail;

namespace ObmeMex.Containers.AnchorLinkContainer
{
    public partial class AnchorLinkContainer : ContainerBase
    {
        /// <summary>
        /// Client ids of the section panels in AddControl order, read by position in AddNavLinks.
        /// </summary>
        private List<string> _contentIds = new List<string>();

        protected override void AddControl(ModuleBase control)
        {
            string id = control.ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
            Panel childPanel = new Panel();
            // The "AnchorLink-" prefix plus the instance id is the server id that AddNavLinks uses
            // to find this panel again.
            childPanel.ID = "AnchorLink-" + id;
            childPanel.CssClass = "anchor-link-section";
            base.AddControl(childPanel, control);
            AnchorLinkContent.Controls.Add(childPanel);
            _contentIds.Add(childPanel.ClientID);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            AddNavLinks();

            string containerInstanceId = string.Format("AnchorLinkContainer{0}", ModuleInstanceId);
            string jsCode = string.Format("var AnchorLink{0} = new VP.AnchorLinkContainer({1});" +
                "AnchorLink{2}.Initialize();", ModuleInstanceId, ModuleInstanceId, ModuleInstanceId);
            SiteContext.Current.PageScripts.Add(containerInstanceId, jsCode);
        }

        private void AddNavLinks()
        {
            // Position in ChildModules, advanced for every module, empty or not, so it stays the
            // index into _contentIds.
            int index = 0;

            foreach (ModuleBase childModule in ChildModules)
            {
                // Empty modules get no link, and their section is removed from AnchorLinkContent
                // by its server id.
                if (childModule.IsEmpty)
                {
                    string id = childModule.ModuleInstanceId.ToString(CultureInfo.InvariantCulture);
                    string divId = "AnchorLink-" + id;
                    Control controlToRemove = AnchorLinkContent.FindControl(divId);
                    if(controlToRemove != null)
                    {
                        AnchorLinkContent.Controls.Remove(controlToRemove);
                    }
                }
                else if (!childModule.IsEmpty && (childModule.GetType().BaseType != typeof(StickyHeaders)))
                {
                    using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
                    {
                        using (HtmlTextWriter writer = new HtmlTextWriter(stringWriter))
                        {
                            // A class named after the module definition is set on the li only when
                            // the module has a title link URL.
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

                            // For example, the third child module links to "#" plus
                            // _contentIds[2], the panel created by the third AddControl call.
                            writer.AddAttribute(HtmlTextWriterAttribute.Href, "#" + _contentIds[index]);

                            string label = string.Empty;

                            label = childModule.Title;

                            writer.RenderBeginTag(HtmlTextWriterTag.A);

                            // With a title link URL, the title becomes a nested anchor to that URL
                            // inside the section anchor; otherwise it is written as encoded text.
                            if (!string.IsNullOrWhiteSpace(childModule.TitleLinkUrl))
                            {
                                writer.AddAttribute(HtmlTextWriterAttribute.Href, childModule.TitleLinkUrl);
                                writer.RenderBeginTag(HtmlTextWriterTag.A);
                                writer.WriteEncodedText(label);
                                writer.RenderEndTag();
                            }
                            else
                            {
                                writer.WriteEncodedText(label);
                            }

                            writer.RenderEndTag();
                            writer.RenderEndTag();

                            // Each link is rendered to a string and added as a literal, so links
                            // appear in ChildModules order.
                            AnchorLinkParentContainer.Controls.Add(new LiteralControl(stringWriter.ToString()));
                        }
                    }
                }
                index++;
            }
        }
    }
}
