/*
 * Exposes the Tournaments configuration section through a lazily cached Instance. Its optional Api
 * element supplies the url and keys.
 */
using System.Configuration;

namespace Tournaments.API.Configuration
{
    public class TournamentsConfigurationSection : ConfigurationSection
    {
        private static TournamentsConfigurationSection _instance;

        [ConfigurationProperty("Api", IsRequired = false)]
        [ConfigurationCollection(typeof(ApiConfigurationElement))]
        public ApiConfigurationElement Api
        {
            get { return this["Api"] as ApiConfigurationElement; }
            set { this["Api"] = value; }
        }

        public static TournamentsConfigurationSection Instance
        {
            get
            {
                if (_instance == null)
                {
                    // A missing section, or one of another type, yields an empty section, so
                    // Instance is never null. Callers check Api.ElementInformation.IsPresent to
                    // tell whether Api was actually configured.
                    _instance = ConfigurationManager.GetSection("Tournaments")
                        as TournamentsConfigurationSection ?? new TournamentsConfigurationSection();
                }
                return _instance;
            }
        }
    }
}
