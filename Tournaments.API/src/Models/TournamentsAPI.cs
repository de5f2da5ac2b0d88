using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Tournaments.API.Utils;
using Tournaments.API.Configuration;

namespace Tournaments.API.Models
{
    /// <summary>
    /// Class containing methods for both secure and non-secure requests to the API.
    /// </summary>
    public class TournamentsAPI
    {
        #region Properties

        /// <summary>
        /// Secret access key for secure authentication
        /// </summary>
        public string SecretKey { get; set; }

        /// <summary>
        /// ApiKey used to identify API user account
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// Url if you want to route requests to local API endpoint or other location
        /// </summary>
        public string Url { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Defaults to reading API key and secret key from configuration, assumes API key has read access
        /// </summary>
        public TournamentsAPI()
        {
            // Config.ApiUrl is only a fallback; a configured Api element replaces the Url and both
            // keys.
            Url = Config.ApiUrl;

            var configuration = TournamentsConfigurationSection.Instance;
            if (configuration != null && configuration.Api != null && configuration.Api.ElementInformation.IsPresent)
            {
                SecretKey = configuration.Api.SecretKey;
                ApiKey = configuration.Api.ApiKey;
                // A configured Url replaces the default even if it is null.
                Url = configuration.Api.Url;
            }
        }

        /// <summary>
        /// Constructs a <see cref="TournamentsAPI"/> object used to send requests to the API
        /// </summary>
        /// <param name="apiKey">Unique key issued to each API user</param>
        /// <param name="secretKey">Private key used for authentication</param>
        public TournamentsAPI(string apiKey, string secretKey)
        {
            Url = Config.ApiUrl;
            SecretKey = secretKey;
            ApiKey = apiKey;
        }

        //Constructor for development workspace
        /// <summary>
        /// Constructs a <see cref="TournamentsAPI"/> object used to send requests to the API
        /// </summary>
        /// <param name="url">Url for the API if you want to send requests to a local endpoint</param>
        /// <param name="apiKey">Unique key issued to each API user</param>
        /// <param name="secretKey">Private key used for authentication</param>
        public TournamentsAPI(string url, string apiKey, string secretKey)
        {
            SecretKey = secretKey;
            ApiKey = apiKey;
            // A null url falls back to the default address.
            Url = url ?? Config.ApiUrl;
        }

        #endregion

        #region Primary API Methods

        private JObject Request(string url, JObject data, Verbs verb, bool secure = false)
        {
            // With secure set the base url is rewritten before the relative path is appended.
            return RequestInternal((secure ? this.SecureUrl(Url) : Url) + url, data, verb);
        }

        private string Request(string url, string json, Verbs verb, bool secure = false)
        {
            // The json must be a JSON object; other JSON throws in JObject.Parse.
            return Request(url, JObject.Parse(json), verb, secure).ToString();
        }

        public JObject GetRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.GET, secure);
        }

        public string GetRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.GET, secure);
        }

        public JObject PostRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.POST, secure);
        }

        public string PostRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.POST, secure);
        }

        public JObject PutRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.PUT, secure);
        }

        public string PutRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.PUT, secure);
        }

        public JObject DeleteRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.DELETE, secure);
        }

        public string DeleteRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.DELETE, secure);
        }

        //Method to create request and catch responses and errors from request
        private JObject RequestInternal(string url, JObject data, Verbs verb)
        {
            // The timestamp is UTC in RFC 1123 form ("r"), and the same string is both signed and
            // sent, so they must match.
            var timestamp = DateTime.Now.ToUniversalTime().ToString("r");
            // Only the path is signed, so query parameters and the host are not covered by the
            // signature.
            var full_path = new Uri(url).LocalPath;
            // Signed text is "ApiKey&VERB&timestamp&path", e.g. "k&GET&Mon, 01 Jan ...
            // GMT&/api/v1/x".
            var message_to_sign = string.Join("&", this.ApiKey, verb, timestamp, full_path);
            var headers = new NameValueCollection
                   {
                       {"Timestamp", timestamp},
                       {"Authentication", string.Format("{0}.{1}", this.ApiKey, CreateSignature(SecretKey, message_to_sign))}
                   };

            switch (verb)
            {
                case Verbs.POST:
                    return Fetcher.Post(url, data, headers);

                case Verbs.PUT:
                    return Fetcher.Put(url, data, headers);

                case Verbs.DELETE:
                    return Fetcher.Delete(url, data, headers);

                default:
                    // Only GET turns any exception into the code 11 unavailable error; POST, PUT
                    // and DELETE let exceptions reach the caller.
                    try
                    {
                        return Fetcher.Get(url, data, headers);
                    }
                    catch (Exception)
                    {
                        return JObject.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(
                                new { Errors = new List<ApiError> { new ApiError(11, "API is currently unavailable") } }));
                    }
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Create HMAC header for API request using base64 hashing
        /// </summary>
        /// <param name="secretKey"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private string CreateSignature(string secretKey, string message)
        {
            var keyBytes = Encoding.UTF8.GetBytes(secretKey);

            string signature;
            using (var hash = new HMACSHA256(keyBytes))
            {
                // The message is uppercased with the invariant culture before hashing, so the server
                // must sign the same uppercased text.
                var computedHash = hash.ComputeHash(Encoding.UTF8.GetBytes(message.ToUpperInvariant()));
                signature = Convert.ToBase64String(computedHash);
            }
            return signature;
        }

        /// <summary>
        /// Converts a url to a secure url by inserting s after http, unless it is already secure
        /// </summary>
        /// <param name="url">Unsecure url</param>
        /// <returns>Secure version of url by inserting the character s after http</returns>
        public string SecureUrl(string url)
        {
            return url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? url : url.Insert(4, "s");
        }

        #endregion

        #region Validation methods

        /// <summary>
        /// Validates Json returned from the API, evaluates to true if no errors from the response
        /// </summary>
        /// <param name="responseData">Object to be converted to JSON</param>
        /// <param name="errors">Errors returned from response</param>
        /// <returns>True if response was valid, false if any errors occurred</returns>
        public bool ValidateResponse(JObject responseData, out IEnumerable<ApiError> errors)
        {
            return ValidateResponseInternal(responseData, out errors);
        }

        /// <summary>
        /// Validates Json returned from the API, evaluates to true if no errors from the response
        /// </summary>
        /// <param name="json">String representation of the JSON result from the API</param>
        /// <param name="errors">Errors returned from response</param>
        /// <returns>True if response was valid, false if any errors occurred</returns>
        public bool ValidateResponse(string json, out IEnumerable<ApiError> errors)
        {
            return ValidateResponseInternal(JObject.Parse(json), out errors);
        }

        private bool ValidateResponseInternal(JObject responseData, out IEnumerable<ApiError> errors)
        {
            // Any reply with an Errors field counts as a failure, whatever its content.
            if (!IsValidResponse(responseData))
            {
                // Errors is evaluated lazily; a missing Code or Message or a non-numeric Code
                // throws only when enumerated.
                errors = from q in responseData["Errors"]
                         select new ApiError(Convert.ToInt32(q["Code"].ToString()), q["Message"].ToString());
                return false;
            }
            else
            {
                errors = Enumerable.Empty<ApiError>();
                return true;
            }
        }

        private bool IsValidResponse(JObject responseData)
        {
            // A null reply is treated as invalid and then fails when Errors is read from it.
            return responseData != null && responseData["Errors"] == null;
        }

        #endregion
    }
}
