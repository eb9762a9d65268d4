using System.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections.ParameterCollections
{
	public class SiteParameterCollection : VerticalPlatform.Core.Collections.Collection<SiteParameter>
	{
		/// <summary>The value of the parameter of the type; null when the site has none.</summary>
		public string GetParameterValue(ParameterType parameterType)
		{
			SiteParameter parameter = this.FirstOrDefault(p => p.ParameterType == parameterType);
			return parameter == null ? null : parameter.ParameterValue;
		}
	}
}
