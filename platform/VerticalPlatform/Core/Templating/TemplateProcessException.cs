/*
 * An exception type for the templating code that adds no members to Exception.
 */
using System;

namespace VerticalPlatform.Core.Templating
{
	public class TemplateProcessException : Exception
	{
	}
}
