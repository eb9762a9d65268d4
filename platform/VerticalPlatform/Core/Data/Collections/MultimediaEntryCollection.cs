/*
 * Typed list of MultimediaEntry entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class MultimediaEntryCollection : VerticalPlatform.Core.Collections.Collection<MultimediaEntry>
	{
	}
}
