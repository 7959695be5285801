/*
 * Configuration section whose single required attribute, providerType, names the provider class
 * that LoadDefaultProvider creates by reflection.
 */
using System.Configuration;

namespace GoFig
{
    public class GoFigureConfigurationSection : ConfigurationSection
    {
        #region Constant (private)

        private const string ProviderTypePropertyName = "providerType";

        #endregion

        #region Public: Properties

        [ConfigurationProperty(
            ProviderTypePropertyName,
            DefaultValue = null,
            IsRequired = true,
            Options = ConfigurationPropertyOptions.IsRequired
            )]
        public string ProviderType
        {
            // A section that omits the attribute fails when it is loaded, because the property is
            // marked required.
            get { return (string)this[ProviderTypePropertyName]; }
            set { this[ProviderTypePropertyName] = value; }
        }

        #endregion
    }
}
