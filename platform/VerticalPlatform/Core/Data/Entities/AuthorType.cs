/*
 * Kinds of author records, stored as the numbers 1 and 2.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum AuthorType
	{
		Author = 1,
		Critic = 2,
	}
}
