/*
 * A collection of author parts, as GetAuthorDisplaySetting returns them in setting order.
 */
namespace VerticalPlatform.Core.Web.UI.Articles
{
	public class AuthorDataItemCollection : VerticalPlatform.Core.Collections.Collection<AuthorDataItem>
	{
	}
}
