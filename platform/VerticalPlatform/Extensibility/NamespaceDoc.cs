namespace VerticalPlatform.Extensibility
{
	/// <summary>Makes the namespace, imported by the site's files, exist in the platform assembly.</summary>
	internal static class NamespaceDoc
	{
	}
}
