/*
 * A kind of module that ModuleInstance rows point to, with name and path.
 */
namespace VerticalPlatform.Core.Data.Entities
{
	public class ModuleDefinition
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
	}
}
