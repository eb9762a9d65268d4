using System;

namespace VerticalPlatform.Core.Services
{
	/// <summary>A service refused a request; the message is for the user.</summary>
	public class ServiceException : Exception
	{
		public ServiceException(string message) : base(message)
		{
		}
	}
}
