using System;

namespace VerticalPlatform.Core.Templating
{
	public class TemplateProcessException : Exception
	{
		public TemplateProcessException(string message) : base(message)
		{
		}
	}
}
