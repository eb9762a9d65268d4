using System.Collections.Generic;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.CompositeEntities
{
	/// <summary>A module instance placed on a page, with its definition, settings and (for containers) child instances.</summary>
	public class ModuleInformation
	{
		public ModuleDefinition Definition { get; set; }
		public ModuleInstance Instance { get; set; }
		public ModuleInstanceSettingsCollection ModuleInstanceSettings { get; set; }
		public List<ModuleInformation> Children { get; set; }
	}
}
