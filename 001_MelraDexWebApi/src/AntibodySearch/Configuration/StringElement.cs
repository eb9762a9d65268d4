/*
 * Defines one configuration child element with a single required key attribute, which
 * StringElementCollection also uses as the element's identity.
 */
using System.Configuration;

namespace MelraDex.Web.Api.AntibodySearch.Configuration
{
    public class StringElement : ConfigurationElement
    {
        private const string StringElementKey = "key";

        [ConfigurationProperty(StringElementKey, IsRequired = true)]
        public string Key
        {
            get { return (string)this[StringElementKey]; }
            set { this[StringElementKey] = value; }
        }
    }
}
