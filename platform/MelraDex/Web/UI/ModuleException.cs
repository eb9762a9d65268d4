using System;

namespace MelraDex.Web.UI
{
	/// <summary>A module's own error.</summary>
	public class ModuleException : Exception
	{
		public ModuleException(string message) : base(message)
		{
		}
	}
}
