namespace ObmeMex.Modules.Exhibition
{
    public partial class ExhibitionMyShowSpecials
    {
        protected global::System.Web.UI.WebControls.HyperLink lnkSpecialsPopup;
    }
}
