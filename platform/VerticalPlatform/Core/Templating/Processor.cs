using System;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

namespace VerticalPlatform.Core.Templating
{
	/// <summary>Fills a text template: each reference "$name.Property.Property" (or "${name.Property}") is replaced by
	/// that value of the named context object; a reference that cannot be resolved is left as written.</summary>
	public class Processor
	{
		private static readonly Regex Reference = new Regex(@"\$\{([A-Za-z_][\w.]*)\}|\$([A-Za-z_]\w*(?:\.[A-Za-z_]\w*)*)");

		public string Process(string template, Hashtable context)
		{
			return Reference.Replace(template, match =>
			{
				string[] names = (match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).Split('.');
				if (!context.ContainsKey(names[0]))
				{
					return match.Value;
				}

				object value = context[names[0]];
				for (int i = 1; i < names.Length && value != null; i++)
				{
					PropertyInfo property = value.GetType().GetProperty(names[i]);
					if (property == null)
					{
						return match.Value;
					}

					value = property.GetValue(value);
				}

				return Convert.ToString(value);
			});
		}
	}
}
