/*
 * Sends HTTP requests with JSON payloads and returns the response body as text or as a parsed
 * JObject. Every public overload goes through RequestInternal. For GET it turns the JSON object's
 * properties into a query string, then it builds an HttpWebRequest with the verb and the caller's
 * headers and hands it to MakeRequest. MakeRequest writes the JSON body for POST, PUT and DELETE
 * and reads the reply. It returns an error JSON instead of throwing when a request fails with a
 * WebException. When Config.Debug is set, replies are echoed to debug output and failures are
 * mailed through Mailer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Tournaments.API.Models;

namespace Tournaments.API.Utils
{
    public class Fetcher
    {
        #region Primary methods

        public static string Get(string url, string data, NameValueCollection headers)
        {
            // The string overloads take JSON text and pass it on as it is.
            return RequestInternal(url, data, Verbs.GET, headers);
        }

        /// <summary>
        /// The input is serialized to JSON text and the reply parsed back, so a reply that is not a
        /// JSON object makes JObject.Parse throw.
        /// </summary>
        public static JObject Get(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.GET, headers));
        }

        public static string Post(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.POST, headers);
        }

        public static JObject Post(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.POST, headers));
        }

        public static string Put(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.PUT, headers);
        }

        public static JObject Put(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.PUT, headers));
        }

        public static string Delete(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.DELETE, headers);
        }

        public static JObject Delete(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.DELETE, headers));
        }

        private static string RequestInternal(string url, string data, Verbs verb, NameValueCollection headers)
        {
            if (verb == Verbs.GET)
            {
                // This cast needs data to be a JSON object.
                var parameters = (JObject)JsonConvert.DeserializeObject(data);
                // The '?' is added only when there is at least one property; an empty object
                // leaves the url unchanged.
                if (parameters.Count > 0) url = string.Format("{0}?", url);

                foreach (KeyValuePair<string, JToken> parameter in parameters)
                {
                    if (parameter.Value.Type != JTokenType.Array)
                    {
                        // Each pair ends with '&'. UrlEncode turns spaces into '+', so {"a":"x
                        // y","b":2} gives "?a=x+y&b=2&".
                        url += parameter.Key + "=" + HttpUtility.UrlEncode(parameter.Value.ToString()) + "&";
                    }
                    else //if is an array
                    {
                        // Array items are URL encoded one by one and joined with commas, e.g. ids
                        // [1,2] become "ids=1,2".
                        url += parameter.Key + "=" + string.Join(",", parameter.Value.Select(item => HttpUtility.UrlEncode(item.ToString()))) + "&";
                    }
                }
            }

            // Trim('&') removes the trailing separator left by the loop.
            var req = CreateRequest(url.Trim('&'), verb);

            req.Headers.Add(headers);

            return MakeRequest(req, data);
        }

        #endregion

        #region Helper methods

        private static HttpWebRequest CreateRequest(string url, Verbs verb)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;
            // WebRequest.Create returns a non-HTTP request for other schemes such as file:, which
            // fails the cast.
            if (request == null)
                throw new Exception("Url not valid for request.");

            request.Method = verb.ToString();
            return request;
        }

        private static string MakeRequest(HttpWebRequest req, string data)
        {
            try
            {
                if (req.Method == Verbs.POST.ToString() ||
                    req.Method == Verbs.PUT.ToString() ||
                    req.Method == Verbs.DELETE.ToString())
                {
                    //convert string data to byte array
                    var byteArray = Encoding.UTF8.GetBytes(data);

                    // The content length is set before the request stream is opened; the body is
                    // the UTF-8 JSON text.
                    req.ContentLength = byteArray.Length;
                    req.ContentType = "application/json";
                    using (var stream = req.GetRequestStream())
                        stream.Write(byteArray, 0, byteArray.Length);
                }

                // GetResponse throws WebException for error status codes, which the catch below
                // handles.
                using (var response = req.GetResponse() as HttpWebResponse)
                    using (var readStream = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read once into a variable so it can be written to debug
                        // output and also returned.
                        if (Config.Debug)
                        {
                            var debugResponse = readStream.ReadToEnd();
                            Debug.Write(debugResponse);
                            return debugResponse;
                        }
                        return readStream.ReadToEnd();
                    }
            }

            //lost connection or other internet issue
            catch (WebException ex)
            {
                // With no response the server was never reached. The caller gets error code 11 in
                // the same Errors shape the API uses, so ValidateResponse reports a failure.
                if (ex.Response == null)
                {
                    if (Config.Debug)
                    {
                        Mailer.Send(req.RequestUri.AbsoluteUri, data, "API is currently unavailable", ex);
                    }
                    return JsonConvert.SerializeObject(new { Errors = new List<ApiError> { new ApiError(11, "API is currently unavailable") } });
                }

                // An error status still carries a body, which is returned as is so the API's own
                // Errors JSON reaches the caller.
                using (var response = ex.Response as HttpWebResponse)
                    using (var r = new StreamReader(response.GetResponseStream()))
                        {
                            var resp = r.ReadToEnd();
                            if (Config.Debug)
                            {
                                Mailer.Send(req.RequestUri.AbsoluteUri, data, resp, ex);
                            }
                            return resp;
                        }
            }
        }
        #endregion
    }
}
