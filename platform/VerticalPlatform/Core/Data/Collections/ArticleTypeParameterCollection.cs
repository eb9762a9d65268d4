using System.Linq;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Data.Entities.Parameters;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ArticleTypeParameterCollection : VerticalPlatform.Core.Collections.Collection<ArticleTypeParameter>
	{
		/// <summary>The value of the parameter of that type; null when there is none.</summary>
		public string GetParameterValue(ParameterType parameterType)
		{
			ArticleTypeParameter parameter = this.FirstOrDefault(p => p.ParameterType == parameterType);
			return parameter == null ? null : parameter.Value;
		}
	}
}
