/*
 * Typed list of GuidedBrowse items; its AddRange skips a null sequence.
 */
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class GuidedBrowseCollection : VerticalPlatform.Core.Collections.Collection<GuidedBrowse>
	{
	}
}
