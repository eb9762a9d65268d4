/*
 * Renders the anchor markup for Disqus comments: an empty div with id disqus_thread and a hidden
 * input with id disqusShortName, whose value is the ArticleDisqusCommentName setting. A missing,
 * empty or whitespace-only setting marks the module empty and renders nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using MelraDex.Web;
using MelraDex.Web.UI;

namespace ObmeMex.Modules.Article
{
    public class DisqusComment : ModuleBase
    {
        private bool _isEmpty;

        protected Literal disqusComment;

        public override bool IsEmpty
        {
            get { return _isEmpty; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var articleDisqusCommentName = GetSetting("ArticleDisqusCommentName");
            // IsNullOrWhiteSpace treats a value such as "   " as missing too.
            if (string.IsNullOrWhiteSpace(articleDisqusCommentName))
            {
                _isEmpty = true;
                return;
            }

            RenderModule(articleDisqusCommentName);
        }

        private void RenderModule(string articleDisqusCommentName)
        {

            using (var stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (var htmlTextWriter = new HtmlTextWriter(stringWriter))
                {
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, "disqus_thread");
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlTextWriter.RenderEndTag();
                    // AddAttribute queues attributes for the next RenderBeginTag, so these attach
                    // to the input, not to the div that was already closed.
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Id, "disqusShortName");
                    htmlTextWriter.AddAttribute(HtmlTextWriterAttribute.Value, articleDisqusCommentName);
                    htmlTextWriter.RenderBeginTag(HtmlTextWriterTag.Input);
                    htmlTextWriter.RenderEndTag();
                    disqusComment.Text = stringWriter.ToString();
                }
            }
        }
    }
}
