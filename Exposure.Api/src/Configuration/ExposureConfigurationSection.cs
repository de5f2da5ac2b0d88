/*
 * Exposes the "Exposure" configuration section and its single optional Api element through a
 * lazily loaded static instance, which ExposureApi's default constructor reads for credentials and
 * base URL.
 */
using System.Configuration;

namespace Exposure.Api.Configuration
{
    public class ExposureConfigurationSection : ConfigurationSection
    {
        private static ExposureConfigurationSection _instance;

        [ConfigurationProperty("Api", IsRequired = false)]
        [ConfigurationCollection(typeof(ApiConfigurationElement))]
        public ApiConfigurationElement Api
        {
            get => base["Api"] as ApiConfigurationElement;
            set => base["Api"] = value;
        }

        /// <summary>
        /// Once _instance is set it is never reset, so the section is read from configuration only
        /// on first access and later changes are not seen.
        /// </summary>
        public static ExposureConfigurationSection Instance
        {
            get
            {
                if(_instance == null)
                {
                    // With no "Exposure" section an empty section is cached, whose Api element is
                    // then not present.
                    _instance = ConfigurationManager.GetSection("Exposure") as ExposureConfigurationSection ?? new ExposureConfigurationSection();
                }

                return _instance;
            }
        }
    }
}
