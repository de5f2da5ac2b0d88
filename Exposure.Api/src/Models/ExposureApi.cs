/*
 * Signs JSON requests, sends them to an API through Fetcher and checks the replies for an Errors
 * array. Credentials and base URL come from the Exposure configuration section or from constructor
 * arguments, with Config.ApiUrl as the fallback. Each public verb method appends a relative path
 * to the base URL, can force https, and goes through RequestInternal, which adds Timestamp and
 * Authentication headers. String overloads parse the JSON text and return the reply as text.
 * Callers then pass the reply to ValidateResponse to separate success from a list of errors.
 */
using Exposure.Api.Configuration;
using Exposure.Api.Models;
using Exposure.Api.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Exposure.Api.Models
{
    public class ExposureApi
    {
        public string SecretKey { get; set; }
        public string ApiKey { get; set; }
        /// <summary>
        /// The initializer runs before either constructor body, so the default constructor keeps
        /// this URL when no Api element is configured.
        /// </summary>
        public string Url { get; set; } = Config.ApiUrl;

        public ExposureApi()
        {
            // This is a static, process-wide setting, so creating an instance changes the protocol
            // for every later request in the application domain.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var config = ExposureConfigurationSection.Instance;
            // Only an Api element actually written in the configuration file overrides the
            // properties; otherwise both keys stay null and Url keeps Config.ApiUrl.
            if(config != null && config.Api != null && config.Api.ElementInformation.IsPresent)
            {
                SecretKey = config.Api.SecretKey;
                ApiKey = config.Api.ApiKey;
                Url = config.Api.Url;
            }
        }

        public ExposureApi(string apiKey, string secretKey) : this(null, apiKey, secretKey)
        {
        }

        public ExposureApi(string url, string apiKey, string secretKey)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            SecretKey = secretKey;
            ApiKey = apiKey;
            // A null url, as passed by the two-argument constructor, falls back to the built-in
            // API address.
            Url = url ?? Config.ApiUrl;
        }

        private JObject Request(string url, JObject data, Verbs verb, bool secure = false)
        {
            // The path is joined by plain concatenation, so it needs its own leading slash; for
            // example, a base ending in /api/v1 plus /teams gives /api/v1/teams.
            return RequestInternal((secure ? SecureUrl(Url) : Url) + url, data, verb);
        }

        private string Request(string url, string json, Verbs verb, bool secure = false)
        {
            return Request(url, JObject.Parse(json), verb, secure).ToString();
        }

        #region Get Requests

        public JObject GetRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.GET, secure);
        }

        public string GetRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.GET, secure);
        }

        #endregion

        #region Post Requests

        public JObject PostRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.POST, secure);
        }

        public string PostRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.POST, secure);
        }

        #endregion

        #region Put Requests

        public JObject PutRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.PUT, secure);
        }

        public string PutRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.PUT, secure);
        }

        #endregion

        #region Delete Requests

        public JObject DeleteRequest(string url, JObject data, bool secure = false)
        {
            return Request(url, data, Verbs.DELETE, secure);
        }

        public string DeleteRequest(string url, string json, bool secure = false)
        {
            return Request(url, json, Verbs.DELETE, secure);
        }

        #endregion

        private JObject RequestInternal(string url, JObject data, Verbs verb)
        {
            // The "r" format gives the UTC time to the second, and the same string goes into both
            // the header and the signature, so the two agree.
            var timestamp = DateTime.Now.ToUniversalTime().ToString("r");
            // The signed text is the ApiKey, verb name, timestamp and URL path joined by
            // ampersands, for example KEY&GET&<timestamp>&/api/v1/teams; LocalPath leaves out any
            // query string.
            var rawData = string.Join("&", ApiKey, verb, timestamp, new Uri(url).LocalPath);

            var headers = new NameValueCollection
            {
                { "Timestamp", timestamp },
                { "Authentication", string.Format("{0}.{1}", ApiKey, CreateSignature(SecretKey, rawData)) }
            };

            switch (verb)
            {
                case Verbs.POST:
                    return Fetcher.Post(url, data, headers);
                case Verbs.PUT:
                    return Fetcher.Put(url, data, headers);
                case Verbs.DELETE:
                    return Fetcher.Delete(url, data, headers);
                // Only GET turns a Fetcher exception into the unavailable error object; on POST,
                // PUT or DELETE, an exception such as a failed parse of a non-JSON reply reaches
                // the caller.
                default:
                    try
                    {
                        return Fetcher.Get(url, data, headers);
                    }
                    catch (Exception)
                    {
                        // If there was a Fetcher exception, makeRequest couldn't be reached and we need to make a custom error response
                        return JObject.Parse(JsonConvert.SerializeObject(new { Errors = new List<ApiError>() { new ApiError(11, "API is currently unavailable") } }));
                    }
            }
        }

        private string CreateSignature(string secretKey, string message)
        {
            var key = Encoding.UTF8.GetBytes(secretKey);

            string hashString;
            using (var hmac = new HMACSHA256(key))
            {
                // The message is upper-cased with the invariant culture before hashing, so the server
                // has to hash the same upper-cased text.
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(message.ToUpperInvariant()));
                hashString = Convert.ToBase64String(hash);
            }

            return hashString;
        }

        public string SecureUrl(string url)
        {
            return url.StartsWith("https:", StringComparison.OrdinalIgnoreCase) ? url : url.Insert(4, "s");
        }

        /// <param name="responseData">Response from an API request.</param>
        /// <returns>Whether the response is free of errors.</returns>
        public bool ValidateResponse(JObject responseData, out IEnumerable<ApiError> errors)
        {
            return ValidateResponseInternal(responseData, out errors);
        }

        /// <param name="json">JSON Response from an API request.</param>
        /// <returns>Whether the response is free of errors.</returns>
        public bool ValidateResponse(string json, out IEnumerable<ApiError> errors)
        {
            return ValidateResponseInternal(JObject.Parse(json), out errors);
        }

        private bool ValidateResponseInternal(JObject responseData, out IEnumerable<ApiError> errors)
        {
            if (!IsValidResponse(responseData))
            {
                // The error list is built lazily, so Code and Message are read only when the
                // caller enumerates it, and a non-numeric Code throws at that point.
                errors = responseData["Errors"]
                    .AsEnumerable()
                    .Select(q => new ApiError(Convert.ToInt32(q["Code"].ToString()), q["Message"].ToString()));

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
            // A reply is valid only when it has no Errors key at all; an empty Errors array still
            // counts as a failure.
            return responseData != null && responseData["Errors"] == null;
        }
    }
}
