/*
 * One add entry in the lookup section's providers collection: a path prefix and the name of the
 * provider type to create for paths that start with it.
 */
using System.Configuration;

namespace GoFig
{
    public class GoFigureLookupProviderElement : ConfigurationElement
    {
        #region Constant (private)

        private const string SettingPrefixPropertyName = "prefix";
        private const string ProviderTypePropertyName = "providerType";

        #endregion

        #region Public: Properties

        /// <summary>
        /// Marked as the element's key. Case does not matter in use, because LoadDefaultProvider
        /// upper-cases both the prefix and each path before comparing.
        /// </summary>
        [ConfigurationProperty(
            SettingPrefixPropertyName,
            IsKey = true,
            DefaultValue = null,
            IsRequired = true,
            Options = ConfigurationPropertyOptions.IsRequired
            )]
        public string SettingPrefix
        {
            get { return (string)this[SettingPrefixPropertyName]; }
            set { this[SettingPrefixPropertyName] = value; }
        }

        /// <summary>
        /// Resolved with Type.GetType, so a type from another assembly needs its assembly-qualified
        /// name.
        /// </summary>
        [ConfigurationProperty(
            ProviderTypePropertyName,
            DefaultValue = null,
            IsRequired = true,
            Options = ConfigurationPropertyOptions.IsRequired
            )]
        public string ProviderType
        {
            get { return (string)this[ProviderTypePropertyName]; }
            set { this[ProviderTypePropertyName] = value; }
        }

        #endregion
    }
}
