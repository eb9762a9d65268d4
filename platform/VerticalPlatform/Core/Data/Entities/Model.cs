namespace VerticalPlatform.Core.Data.Entities
{
	public class Model
	{
		public int Id { get; set; }
	}
}
