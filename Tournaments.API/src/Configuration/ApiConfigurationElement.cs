/*
 * Maps the Api configuration element's required Url, ApiKey and SecretKey attributes onto string
 * properties that TournamentsConfigurationSection exposes.
 */
using System.Configuration;

namespace Tournaments.API.Configuration
{
    public class ApiConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Get and Set use the base indexer, so each key must match the name in its
        /// ConfigurationProperty attribute.
        /// </summary>
        private object Get(string key) { return this[key]; }
        private void Set(string key, object value) { this[key] = value; }

        /// <summary>
        /// IsRequired makes loading fail when an Api element lacks this attribute.
        /// </summary>
        [ConfigurationProperty("Url", IsKey = false, IsRequired = true)]
        public string Url
        {
            get { return this.Get("Url") as string; }
            set { this.Set("Url", value); }
        }

        [ConfigurationProperty("ApiKey", IsKey = false, IsRequired = true)]
        public string ApiKey
        {
            get { return this.Get("ApiKey") as string; }
            set { this.Set("ApiKey", value); }
        }

        [ConfigurationProperty("SecretKey", IsKey = false, IsRequired = true)]
        public string SecretKey
        {
            get { return this.Get("SecretKey") as string; }
            set { this.Set("SecretKey", value); }
        }
    }
}
