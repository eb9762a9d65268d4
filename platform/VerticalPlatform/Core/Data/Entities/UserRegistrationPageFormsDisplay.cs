namespace VerticalPlatform.Core.Data.Entities
{
	public enum UserRegistrationPageFormsDisplay
	{
		LoginAndRegistration = 0,
		RegisterAndLogin = 0,
		Register = 1,
	}
}
