using System;
using System.Linq;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;
using VerticalPlatform.Core.Constants;
using System.Globalization;

namespace ObmeMex.Modules
{
    /// <summary>
    /// ModuleSettingsBase is base class for Module control classes. It must be derived to be used.
    /// It holds all the properties the Module Configuration needs.
    /// </summary>
    public class ModuleSettingsBase
    {
      
        /// <summary>
        /// Returns defaultValue when the setting is absent. A present value is parsed with the
        /// current culture, so a non-numeric value throws instead of falling back.
        /// </summary>
        public ContentType GetContentType(string settingName, ContentType defaultValue, ModuleInstanceSettingsCollection _settings)
        {
            ContentType retVal = defaultValue;
            if (_settings.Contains(settingName))
            {
                return (ContentType)int.Parse(_settings[settingName].Value, CultureInfo.CurrentCulture);
            }
            return retVal;
        }
    }
}
