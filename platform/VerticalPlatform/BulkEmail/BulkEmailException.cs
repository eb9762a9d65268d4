using System;

namespace VerticalPlatform.BulkEmail
{
	/// <summary>A bulk e-mail provider refused or failed a request.</summary>
	public class BulkEmailException : Exception
	{
		public BulkEmailException(string message) : base(message)
		{
		}
	}
}
