using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CategoryCollection : VerticalPlatform.Core.Collections.Collection<Category>
	{
	}
}
