/*
 * A name and value setting of one module instance, both kept as strings.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ModuleInstanceSetting
	{
		public int Id { get; set; }
		public int ModuleInstanceId { get; set; }
		public string Name { get; set; }
		public string Value { get; set; }
	}
}
