/*
 * Typed list of LeadFieldOption entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class LeadFieldOptionCollection : VerticalPlatform.Core.Collections.Collection<LeadFieldOption>
	{
	}
}
