namespace ObmeMex.Modules.ProductDetail
{
    public partial class Questionnaire
    {
        protected global::System.Web.UI.WebControls.Literal ltlQuestionnaireSection;
    }
}
