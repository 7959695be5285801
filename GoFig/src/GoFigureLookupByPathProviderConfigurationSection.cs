/*
 * Configuration section for the lookup provider. It has two flags that keep or drop the built-in
 * appSettings and connectionStrings providers, and a providers collection of prefix-to-type
 * entries edited with add, clear and remove elements. LoadDefaultProvider reads it only when the
 * main section is absent or yields no provider.
 */
using System.Configuration;

namespace GoFig
{
    public class GoFigureLookupByPathProviderConfigurationSection : ConfigurationSection
    {
        #region Constant (private)

        private const string IncludeAppSettingsProviderPropertyName = "includeAppSettings";
        private const string IncludeConnectionStringsProviderPropertyName = "includeConnectionStrings";

        private const string ProvidersPropertyName = "providers";

        private const string AddProviderName = "add";
        private const string ClearProviderName = "clear";
        private const string RemoveProviderName = "remove";

        #endregion

        #region Public: Properties

        /// <summary>
        /// Defaults to true, so omitting the attribute keeps "appSettings:" mapped to the local
        /// appSettings provider.
        /// </summary>
        [ConfigurationProperty(
            IncludeAppSettingsProviderPropertyName,
            DefaultValue = true,
            IsRequired = false
            )]
        public bool IncludeAppSettingsProvider
        {
            get { return (bool)this[IncludeAppSettingsProviderPropertyName]; }
            set { this[IncludeAppSettingsProviderPropertyName] = value; }
        }

        /// <summary>
        /// Defaults to true; set it to false to leave "connectionStrings:" paths to a configured
        /// provider or the dictionary fallback.
        /// </summary>
        [ConfigurationProperty(
            IncludeConnectionStringsProviderPropertyName,
            DefaultValue = true,
            IsRequired = false
            )]
        public bool IncludeConnectionStringsProvider
        {
            get { return (bool)this[IncludeConnectionStringsProviderPropertyName]; }
            set { this[IncludeConnectionStringsProviderPropertyName] = value; }
        }

        /// <summary>
        /// The collection attribute maps the add, clear and remove item names to these element
        /// names inside the providers element.
        /// </summary>
        [ConfigurationProperty(ProvidersPropertyName, IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(GoFigureLookupProviderElementCollection), AddItemName = AddProviderName, ClearItemsName = ClearProviderName, RemoveItemName = RemoveProviderName)]
        public GoFigureLookupProviderElementCollection Providers
        {
            // Has no setter because the configuration system creates and fills the collection when
            // the section loads.
            get { return (GoFigureLookupProviderElementCollection)this[ProvidersPropertyName]; }
        }

        #endregion
    }
}
