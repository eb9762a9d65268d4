namespace VerticalPlatform.Core.Constants
{
	/// <summary>Names of module instance settings.</summary>
	public static class ModuleSettings
	{
		public const string ProductDescriptionModuleHideWhenEmpty = "ProductDescriptionModuleHideWhenEmpty";
	}
}
