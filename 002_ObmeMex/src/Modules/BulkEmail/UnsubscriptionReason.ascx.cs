/*
 * Shows the page reached from an unsubscribe link. The email address in the query string is looked
 * up as a public user of the current site, and the result picks one of two HTML blocks. Each block
 * is built into a string and placed in the ltlUnsubscriptionReasons literal. When a user is found
 * who has no email opt-outs yet, the page offers a feedback form with reason radio buttons, a
 * disabled free-text area, a button and a hidden field carrying the user's id. When no user is
 * found, or the user already has an opt-out, only a short thank-you message is shown after the
 * same header.
 */
using System;
using System.IO;
using System.Globalization;
using System.Web.UI;

using MelraDex.Web.UI;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Services;

using MelraDex.Web;

namespace ObmeMex.Modules.BulkEmail
{
    public partial class UnsubscriptionReason : ModuleBase
    {
        /// <summary>
        /// Used for both lookups: the user by site and email, and then that user's opt-out list.
        /// </summary>
        private UserService _userService = ServiceFactory.CreateService<UserService>();
        /// <summary>
        /// Set by ReadParametersFromQueryString. Null here means the success message is shown
        /// instead of the form, and RenderHiddenData relies on it being non-null.
        /// </summary>
        private PublicUser _publicUser;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Must run before the branch below, because it alone decides whether _publicUser stays
            // set.
            ReadParametersFromQueryString();

            if (_publicUser != null)
            {
                RenderUnsubscribeReasonHtml();
            }
            else
            {
                RenderUnsubscribeSuccessHtml();
            }
        }

        private void ReadParametersFromQueryString()
        {
            var emailAddress =  Request.QueryString["email"];
            // The lookup is scoped to the current site, so the same address on another site is a
            // different user. A missing email parameter reaches the service as null.
            _publicUser = _userService.GetPublicUser(SiteContext.Current.Site.Id, emailAddress);

            // A user who already has any opt-out record is treated like an unknown one. Clearing
            // the field sends OnLoad to the plain success message, so the reason form is offered
            // only while the found user's opt-out count is zero.
            if (_publicUser != null && _userService.GetPublicUserEmailOptoutsForPublicUser(_publicUser.Id).Count > 0)
            {
                _publicUser = null;
            }

        }

        private void RenderUnsubscribeReasonHtml()
        {
            // The form is assembled as one string, in the order the helpers are called, and
            // assigned to the literal in a single step. Reordering the calls reorders the markup.
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    RenderHeader(htmlWriter);
                    RenderMessage(htmlWriter);
                    RenderReasons(htmlWriter);
                    RenderError(htmlWriter);
                    RenderOtherReason(htmlWriter);
                    RenderSubmit(htmlWriter);
                    RenderHiddenData(htmlWriter);

                    ltlUnsubscriptionReasons.Text = stringWriter.ToString();
                }
            }
        }

        private void RenderUnsubscribeSuccessHtml()
        {
            using (StringWriter stringWriter = new StringWriter(CultureInfo.CurrentCulture))
            {
                using (HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter))
                {
                    RenderHeader(htmlWriter);
                    RenderSuccessMessage(htmlWriter);
                   
                    ltlUnsubscriptionReasons.Text = stringWriter.ToString();
                }
            }
        }
        /// <summary>
        /// Shared by both outcomes, so the heading reads the same whether or not the feedback form
        /// follows.
        /// </summary>
        private void RenderHeader(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionHeader");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H2);
            htmlWriter.Write("Unsubscribe Successful");
            htmlWriter.RenderEndTag(); // h2
            htmlWriter.RenderEndTag(); // div unsubscriptionHeader
        }

        private void RenderMessage(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionMessage");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.Write("You have been removed.");
            // WriteBeginTag writes only the opening '<br' without closing it, so the following '
            // />' completes a self-closing line break.
            htmlWriter.WriteBeginTag("br");
            htmlWriter.Write(" />");
            htmlWriter.Write("You will recieve one final email to confirm that we unsubscribed you.");
            htmlWriter.WriteBeginTag("br");
            htmlWriter.Write(" />");
            htmlWriter.Write("If you have a moment, Please let us know why you unsubscribed:");
            htmlWriter.RenderEndTag(); // div unsubscriptionMessage
        }

        private void RenderReasons(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionFeedback");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "feedbackList");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            // Each text doubles as the radio value, so changing a wording changes what the page
            // offers as the chosen reason. The last entry is the one the free-text area belongs
            // to.
            string[] reasons = new string[] {
                "I no longer want to receive these emails",
                "I never signed up for this mailing list",
                "The emails are inappropriate",
                "The emails are spam and should be reported",
                "Other (fill in reason below)"
            };

            // With five reasons, this produces li ids lirb0 to lirb4 around radio inputs rb0 to
            // rb4. They all share the name feedback, so only one can be chosen at a time.
            for (int i = 0; i < reasons.Length; i++)
            {
                string raidoButtonId = "rb" + i;

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "li" + raidoButtonId);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, raidoButtonId);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, "feedback");

                // Preselecting the first reason means the group starts out with a selected value.
                if (i == 0)
                {
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                }
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "rbFeedback");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, reasons[i]);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);

                // The reason text is written right after the input tag as its visible label.
                htmlWriter.Write(reasons[i]);
                htmlWriter.RenderEndTag(); // input

                htmlWriter.RenderEndTag(); // li
            }
            htmlWriter.RenderEndTag(); // feedbackList ul
            htmlWriter.RenderEndTag(); // unsubscriptionFeedback div
        }

        private void RenderError(HtmlTextWriter htmlWriter)
        {
            // The div opens with no attributes. The id and class queued after it attach to the
            // span, which is rendered empty as a place for an error message.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "unsubscriptionError");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "error");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
            htmlWriter.RenderEndTag(); //span
            htmlWriter.RenderEndTag(); // div
        }

        private void RenderOtherReason(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "feedbacktext");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, "feedbacktext");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "feedbackTextArea");
            // The text area is rendered disabled, so it starts out not editable, and HTML forms do
            // not post a disabled control's contents.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Disabled, String.Empty);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Textarea);
            htmlWriter.RenderEndTag(); // textarea
            htmlWriter.RenderEndTag(); // div
        }

        private void RenderSubmit(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "btnSubmitSubscriptionReason");
            // It is type button rather than submit, so clicking it does not post a form by itself.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionButtons button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, "Submit");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag(); // Input
            htmlWriter.RenderEndTag(); //div

        }

        private void RenderHiddenData(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "hdnPublicUserId");
            // Uses the invariant culture so the id is written the same way whatever the current
            // culture is.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Value, _publicUser.Id.ToString(CultureInfo.InvariantCulture));
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Input);
            htmlWriter.RenderEndTag(); // Input
        }

        /// <summary>
        /// Shown in place of the form when there is no user to collect feedback for.
        /// </summary>
        private void RenderSuccessMessage(HtmlTextWriter htmlWriter)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "unsubscriptionMessage");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.Write("You have been removed.");
            htmlWriter.WriteBeginTag("br");
            htmlWriter.Write(" />");
            htmlWriter.Write("Thank you.");
            htmlWriter.RenderEndTag(); // div unsubscriptionMessage
        }
    }
}
