namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>A currency.</summary>
	public class Currency
	{
		public int Id { get; set; }
		public string Symbol { get; set; }
	}
}
