/*
 * Collects StringElement entries from configuration, identifying each by its key attribute, and
 * exposes those keys as strings.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace MelraDex.Web.Api.AntibodySearch.Configuration
{
    public class StringElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new StringElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((StringElement)element).Key;
        }

        public IList<string> Keys
        {
            get
            {
                // Builds a new list on each access, in the collection's order.
                return BaseGetAllKeys()
                    .Select(i => i.ToString())
                    .ToList();
            }
        }
    }
}
