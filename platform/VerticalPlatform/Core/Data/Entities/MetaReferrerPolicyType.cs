/*
 * Referrer policy choices for the HTML meta referrer tag, stored as numbers.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum MetaReferrerPolicyType
	{
		None = 0,
		NoReferrerWhenDowngrade = 2,
		Origin = 3,
		OriginWhenCrossOrigin = 4,
		UnsafeUrl = 5,
	}
}
