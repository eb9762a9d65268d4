using Newtonsoft.Json;

namespace VerticalPlatform.Core.Data.Dto
{
	/// <summary>The answer of the reCAPTCHA verification service.</summary>
	public class RecaptchaResponseDto
	{
		[JsonProperty("success")]
		public bool Success { get; set; }
	}
}
