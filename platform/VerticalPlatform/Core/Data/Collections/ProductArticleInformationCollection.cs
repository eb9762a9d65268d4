/*
 * Typed list of ProductArticleInformation items; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.CompositeEntities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ProductArticleInformationCollection : VerticalPlatform.Core.Collections.Collection<ProductArticleInformation>
	{
	}
}
