/*
 * Typed list of CampaignType entities; AddRange ignores a null sequence.
 */
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class CampaignTypeCollection : VerticalPlatform.Core.Collections.Collection<CampaignType>
	{
	}
}
