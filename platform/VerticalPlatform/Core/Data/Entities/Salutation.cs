/*
 * A salutation choice: an id and the text shown for it.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class Salutation
	{
		public int Id { get; set; }
		public string Text { get; set; }
	}
}
