/*
 * Shared fields of category, page, product, site and vendor settings; a new one starts enabled.
 */
namespace VerticalPlatform.Core.Data.Entities.Parameters
{
	public class BaseParameter
	{
		public int Id { get; set; }
		public ParameterType ParameterType { get; set; }
		public string ParameterValue { get; set; }
		public bool Enabled { get; set; } = true;
	}
}
