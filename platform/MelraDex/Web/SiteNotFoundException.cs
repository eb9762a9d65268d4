using System;

namespace MelraDex.Web
{
	/// <summary>Thrown when no site is bound to the request's host.</summary>
	public class SiteNotFoundException : Exception
	{
		public SiteNotFoundException(string message) : base(message)
		{
		}
	}
}
