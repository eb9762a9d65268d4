/*
 * Builds the final page output after prerendering. It emits one inline script block from the site
 * context's page scripts. It then collects analytics from module controls anywhere in the control
 * tree, merges them into the site context and generates analytics script. Both results go into
 * placeholders appended to the page's controls, and a rendered event is raised last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using VerticalPlatform.Core.Web.Providers;
using MelraDex.Web;
using MelraDex.Web.Providers;
using MelraDex.Web.UI;

namespace ObmeMex
{
    public partial class DynamicPage : PageBase
    {
        protected override void OnPreRenderComplete(EventArgs e)
        {
            base.OnPreRenderComplete(e);
            SetPageJavaScripts();
            SetWebAnalyticsCode();
            // Raised only after both placeholders have been appended to Controls.
            OnPageRendered(new EventArgs());
        }

        private void SetPageJavaScripts()
        {
            var builder = new StringBuilder();
            // The placeholder is added even when there are no scripts, so phScriptBody always
            // exists, possibly empty.
            var phScriptBody = new PlaceHolder { ID = "phScriptBody" };

            if (SiteContext.Current.PageScripts.Count > 0)
            {
                // Every registered script is concatenated into a single script element, in the
                // enumeration order of the PageScripts keys.
                builder.Append("<script type=\"text/javascript\">");
                foreach (var key in SiteContext.Current.PageScripts.Keys)
                {
                    builder.Append(SiteContext.Current.PageScripts[key]);
                }
                builder.Append("</script>");
                phScriptBody.Controls.Add(new LiteralControl(builder.ToString()));
            }

            Controls.Add(phScriptBody);
        }

        private void SetWebAnalyticsCode()
        {
            WebAnalytics mergedAnalytics = null;
            // Only ModuleBase controls come back from the flattening, so a provider is found only
            // if it is also a ModuleBase.
            var allControls = FlattenControlList(Controls.Cast<Control>().ToList());
            var webAnalyticsProviders = allControls
                .Where(c =>
                       {
                           var provider = c as IWebAnalyticsProvider;
                           return provider != null;
                       })
                .Cast<IWebAnalyticsProvider>();

            foreach (var provider in webAnalyticsProviders)
            {
                // The first provider's result becomes the merge target, and every later result is
                // merged into that same object.
                if(mergedAnalytics == null)
                {
                    mergedAnalytics = provider.GetWebAnalytics();
                } else
                {
                    mergedAnalytics.Merge(provider.GetWebAnalytics());
                }
            }

            // With no providers, any WebAnalyticsData already in the site context is left as it
            // was.
            if(mergedAnalytics != null)
            {
                SiteContext.Current.WebAnalyticsData = mergedAnalytics;
            }

            var phAnalyticScripts = new PlaceHolder
            {
                ID = "phAnalyticScripts"
            };
            // The same placeholder is passed for both targets, so all generated analytics code
            // lands in phAnalyticScripts.
            var analyticsManager = new WebAnalyticsCodeBuilder(Request, phAnalyticScripts, phAnalyticScripts);
            analyticsManager.SetWebAnalyticsCode();

            Controls.Add(phAnalyticScripts);
        }

        private static IEnumerable<Control> FlattenControlList(IEnumerable<Control> childControls)
        {
            // Descendants come before ancestors. For [A] whose only child is B, both ModuleBase,
            // the recursion on [B] yields [] then [B], and A is appended after, giving [B, A].
            // Controls that are not ModuleBase are walked but never returned.
            var controls = childControls.ToList();

            // depth first flattening
            return controls
                .SelectMany(c => FlattenControlList(c.Controls.Cast<Control>().ToList()))
                .Concat(controls.Where(c => c is ModuleBase)
                        .ToList());
        }
    }
}
