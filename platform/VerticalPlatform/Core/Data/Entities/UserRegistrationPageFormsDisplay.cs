namespace VerticalPlatform.Core.Data.Entities
{
	/// <summary>The sections the login/register page shows (query "urfd"); None shows them all.</summary>
	[System.Flags]
	public enum UserRegistrationPageFormsDisplay
	{
		None = 0,
		LoginAndRegistration = 0,
		RegisterAndLogin = 0,
		RegisterOnly = 1,
		Register = 1,
		LoginFormOnly = 2,
		PasswordResetOnly = 4,
		All = 7,
		RegisterModal = 8,
	}
}
