namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Matrix layouts named in the AJAX element ids (1 = row-based).</summary>
	public enum MatrixTypes
	{
		ProductCompression = 1,
	}
}
