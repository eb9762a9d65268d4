/*
 * The kinds of menu action link, as MenuAction.MenuActionType stores them.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public enum MenuActionType
	{
		Login = 1,
		Logout = 2,
		CreateAccount = 3,
		UserProfile = 4,
	}
}
