using VerticalPlatform.Core.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Data.Collections
{
	public class ModuleInstanceSettingsCollection : Collection<ModuleInstanceSetting>
	{
		/// <summary>The setting of that name; null when there is none.</summary>
		public ModuleInstanceSetting this[string name]
		{
			get { return Find(s => s.Name == name); }
		}

		/// <summary>Whether there is a setting of that name.</summary>
		public bool Contains(string name)
		{
			return this[name] != null;
		}
	}
}
