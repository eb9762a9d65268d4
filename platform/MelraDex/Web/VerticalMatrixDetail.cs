namespace MelraDex.Web
{
	/// <summary>Matrix figures offered to templates as "context".</summary>
	public class VerticalMatrixDetail
	{
		public int FilteredProductCount { get; set; }
		public int ReviewCount { get; set; }
	}
}
