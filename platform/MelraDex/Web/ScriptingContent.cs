namespace MelraDex.Web
{
	/// <summary>The default templates (Processor syntax) of texts a site may override.</summary>
	public static class ScriptingContent
	{
		/// <summary>The search-category count paragraph; "context" is a VerticalMatrixDetail.</summary>
		public static string GetSearchCategoryParagraphScript()
		{
			return "Showing $context.CurrentPageProductCount of $context.FilteredProductCount $context.CategoryDescriptionPlural from $context.VendorCount companies.";
		}
	}
}
