namespace ObmeMex.Modules.BulkEmail
{
    public partial class UnsubscriptionReason
    {
        protected global::System.Web.UI.WebControls.Literal ltlUnsubscriptionReasons;
    }
}
