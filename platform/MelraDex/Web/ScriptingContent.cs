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

		/// <summary>The guided browse title; "context" is a GuidedBrowseDetail.</summary>
		public static string GetGuidedBrowseModuleTitleScript()
		{
			return "$context.Category.Name - $context.GuidedBrowse.Name";
		}
	}
}
