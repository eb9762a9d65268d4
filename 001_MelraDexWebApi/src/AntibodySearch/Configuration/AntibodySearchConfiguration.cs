/*
 * Maps the application's antibody search configuration section to typed properties: a page size, a
 * required category id, an optional list of specification keys, a required supplier page action
 * and a required vendor compressed size. Settings fetches the section by its path, and each getter
 * casts the value that the ConfigurationSection indexer holds for its attribute name.
 */
using System.Configuration;

namespace MelraDex.Web.Api.AntibodySearch.Configuration
{
    public class AntibodySearchConfiguration : ConfigurationSection
    {
        private const string PageSizeKey = "pageSize";
        private const string AntibodySearchCategoryIdKey = "antibodySearchCategoryId";
        private const string SpecificationsKey = "specifications";
        private const string SupplierPageActionKey = "supplierPageAction";
        private const string VendorCompressedSizeKey = "vendorCompressedSize";

        public static AntibodySearchConfiguration Settings
        {
            get
            {
                object config = ConfigurationManager.GetSection("verticalPlatform/webApi/antibodySearch");
                // The as cast gives null when the section is absent or registered under another
                // type, so callers must check before use.
                return config as AntibodySearchConfiguration;
            }
        }

        /// <summary>
        /// When the attribute is omitted, PageSize returns 20.
        /// </summary>
        [ConfigurationProperty(PageSizeKey, DefaultValue = 20, IsRequired = false)]
        public int PageSize
        {
            get { return (int)this[PageSizeKey]; }
        }

        /// <summary>
        /// Required attributes that are missing make the section fail to load with a configuration
        /// error rather than fall back to zero.
        /// </summary>
        [ConfigurationProperty(AntibodySearchCategoryIdKey, IsRequired = true)]
        public int AntibodySearchCategoryId
        {
            get { return (int)this[AntibodySearchCategoryIdKey]; }
        }

        /// <summary>
        /// As the default collection, its entries sit directly inside the section element with no
        /// wrapping element.
        /// </summary>
        [ConfigurationProperty(SpecificationsKey, IsDefaultCollection = true, IsRequired = false)]
        public StringElementCollection Specifications
        {
            get { return (StringElementCollection)this[SpecificationsKey]; }
        }

        [ConfigurationProperty(SupplierPageActionKey, IsRequired = true)]
        public string SupplierPageAction
        {
            get { return (string)this[SupplierPageActionKey]; }
        }

        [ConfigurationProperty(VendorCompressedSizeKey, IsRequired = true)]
        public int VendorCompressedSize
        {
            get { return (int)this[VendorCompressedSizeKey]; }
        }
    }
}
