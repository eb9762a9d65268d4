namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>Specification display flags; Table is the matrix flag of DisplayOption.</summary>
	public static class SpecDisplayOptions
	{
		public const int Table = DisplayOption.Matrix;
	}
}
