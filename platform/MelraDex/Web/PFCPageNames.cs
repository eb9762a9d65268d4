namespace MelraDex.Web
{
	/// <summary>Names of the pages every site has.</summary>
	public enum PFCPageNames
	{
		LoginRegister,
		PageNotFoundError,
	}
}
