using System.Collections.Generic;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class ModuleService
	{
		/// <summary>The page's module instances, in SortOrder.</summary>
		public List<ModuleInstance> GetModuleInstanceByPageId(int pageId)
		{
			return Db.Query<ModuleInstance>("SELECT * FROM ModuleInstance WHERE PageId = @pageId ORDER BY SortOrder, Id", "@pageId", pageId);
		}

		public ModuleInstanceSettingsCollection GetModuleInstanceSettings(int moduleInstanceId)
		{
			return Db.QueryInto<ModuleInstanceSettingsCollection, ModuleInstanceSetting>("SELECT * FROM ModuleInstanceSetting WHERE ModuleInstanceId = @id", "@id", moduleInstanceId);
		}

		public ModuleDefinition GetModuleDefinition(int moduleDefinitionId)
		{
			return Db.Single<ModuleDefinition>("SELECT * FROM ModuleDefinition WHERE Id = @id", "@id", moduleDefinitionId);
		}
	}
}
