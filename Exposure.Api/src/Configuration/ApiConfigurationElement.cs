/*
 * Maps the Url, ApiKey and SecretKey attributes of the Api configuration element onto string
 * properties, reading and writing through the base element's keyed property store.
 */
using System.Configuration;

namespace Exposure.Api.Configuration
{
    public class ApiConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Get and Set wrap the base indexer, so each key string must match the name given in its
        /// ConfigurationProperty attribute exactly.
        /// </summary>
        private object Get(string key)
        {
            return base[key];
        }

        private void Set(string key, object value)
        {
            base[key] = value;
        }

        /// <summary>
        /// IsRequired only takes effect when the Api element is present, and then a missing
        /// attribute makes loading the section fail.
        /// </summary>
        [ConfigurationProperty("Url", IsRequired = true, IsKey = false)]
        public string Url
        {
            get => Get("Url") as string;
            set => Set("Url", value);
        }

        [ConfigurationProperty("ApiKey", IsRequired = true, IsKey = false)]
        public string ApiKey
        {
            get => Get("ApiKey") as string;
            set => Set("ApiKey", value);
        }

        [ConfigurationProperty("SecretKey", IsRequired = true, IsKey = false)]
        public string SecretKey
        {
            get => Get("SecretKey") as string;
            set => Set("SecretKey", value);
        }
    }
}
