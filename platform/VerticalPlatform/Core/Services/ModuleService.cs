/*
 * Reads a page's module layout from the database: its instances in order, the distinct definitions
 * they use, and the settings of one instance or of all the page's instances, each in one query.
 */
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
			// Id breaks ties between equal SortOrder values, keeping the order the same across
			// calls.
			return Db.Query<ModuleInstance>("SELECT * FROM ModuleInstance WHERE PageId = @pageId ORDER BY SortOrder, Id", "@pageId", pageId);
		}

		public ModuleInstanceSettingsCollection GetModuleInstanceSettings(int moduleInstanceId)
		{
			return Db.QueryInto<ModuleInstanceSettingsCollection, ModuleInstanceSetting>("SELECT * FROM ModuleInstanceSetting WHERE ModuleInstanceId = @id", "@id", moduleInstanceId);
		}

		/// <summary>The definitions of the page's module instances, each once.</summary>
		public List<ModuleDefinition> GetModuleDefinitionsByPageId(int pageId)
		{
			// The IN subquery returns each definition once even when several instances share it.
			return Db.Query<ModuleDefinition>("SELECT * FROM ModuleDefinition WHERE Id IN (SELECT ModuleDefinitionId FROM ModuleInstance WHERE PageId = @pageId)", "@pageId", pageId);
		}

		/// <summary>The settings of all the page's module instances.</summary>
		public List<ModuleInstanceSetting> GetModuleInstanceSettingsByPageId(int pageId)
		{
			return Db.Query<ModuleInstanceSetting>("SELECT * FROM ModuleInstanceSetting WHERE ModuleInstanceId IN (SELECT Id FROM ModuleInstance WHERE PageId = @pageId)", "@pageId", pageId);
		}
	}
}
