/*
 * Sends HTTP requests with JSON payloads and returns the reply text, or a parsed JObject from the
 * JObject overloads. Every overload goes through RequestInternal, which turns the JSON object into
 * a query string for GET, leaves it as the body for other verbs, and adds the caller's headers.
 * MakeRequest writes the body and reads the reply. It returns the body of an HTTP error status as
 * text, turns a connection failure into a fixed Errors object, and mails details when Config.Debug
 * is on.
 */
using Exposure.Api.Models;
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

namespace Exposure.Api.Utils
{
    /// <summary>
    /// The member names become HTTP method names through ToString, so they must stay upper-case.
    /// </summary>
    public enum Verbs
    {
        GET = 0x0,
        POST = 0x1,
        PUT = 0x2,
        DELETE = 0x3,
    }

    public class Fetcher
    {
        #region string

        public static string Get(string url, string data, NameValueCollection headers)
        {
            // The string is JSON text already, so it is passed on as it is.
            return RequestInternal(url, data, Verbs.GET, headers);
        }

        public static string Post(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.POST, headers);
        }

        public static string Put(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.PUT, headers);
        }

        public static string Delete(string url, string data, NameValueCollection headers)
        {
            return RequestInternal(url, data, Verbs.DELETE, headers);
        }

        #endregion

        #region JObject

        public static JObject Get(string url, JObject data, NameValueCollection headers)
        {
            // The JObject overloads serialize the data to text and parse the reply again, so a
            // non-JSON body from the server makes JObject.Parse throw here.
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.GET, headers));
        }

        public static JObject Post(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.POST, headers));
        }

        public static JObject Put(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.PUT, headers));
        }

        public static JObject Delete(string url, JObject data, NameValueCollection headers)
        {
            return JObject.Parse(RequestInternal(url, JsonConvert.SerializeObject(data), Verbs.DELETE, headers));
        }

        #endregion

        private static string RequestInternal(string url, string data, Verbs verb, NameValueCollection headers)
        {
            if (verb == Verbs.GET)
            {
                // Input data is a JSON object, we want to add data to end of URL
                var jsonData = (JObject)JsonConvert.DeserializeObject(data);
                if (jsonData.Count > 0) url = string.Format("{0}?", url);
                foreach (var item in jsonData)
                {
                    if (item.Value.Type != JTokenType.Array)
                    {
                        // Each pair ends with "&", and the last one is trimmed before sending; for
                        // example, {"id":5,"q":"a b"} becomes ?id=5&q=a+b.
                        url += item.Key + "=" + HttpUtility.UrlEncode(item.Value.ToString()) + "&";
                    }
                    else
                    {
                        // Each element is URL-encoded on its own, then the elements are joined with commas
                        url += item.Key + "=" + string.Join(",", item.Value.Select(element => HttpUtility.UrlEncode(element.ToString()))) + "&";
                    }
                }
            }

            // Trim removes the trailing "&"; with empty GET data no "?" was added, so the URL goes
            // out unchanged.
            HttpWebRequest req = CreateRequest(url.Trim('&'), verb);
            req.Headers.Add(headers);
            return MakeRequest(req, data);
        }

        private static HttpWebRequest CreateRequest(string url, Verbs verb)
        {
            var request = WebRequest.Create(url) as HttpWebRequest;
            // A URL with a scheme that does not produce an HttpWebRequest is rejected here; a
            // malformed URL throws from WebRequest.Create before this point.
            if (request == null) throw new Exception("Url not valid for request.");

            request.Method = verb.ToString();

            return request;
        }

        private static string MakeRequest(HttpWebRequest req, string data)
        {
            try
            {
                // Only POST, PUT and DELETE carry a JSON body, because GET data has already been
                // moved into the query string.
                if (req.Method == Verbs.POST.ToString() || req.Method == Verbs.PUT.ToString() || req.Method == Verbs.DELETE.ToString())
                {
                    var encodedData = Encoding.UTF8.GetBytes(data);
                    // ContentLength is the UTF-8 byte count, not the character count, and must be
                    // set before the request stream is opened.
                    req.ContentLength = encodedData.Length;
                    req.ContentType = "application/json";
                    using (var post = req.GetRequestStream())
                    {
                        post.Write(encodedData, 0, encodedData.Length);
                    }
                }

                // GetResponse throws WebException for 4xx and 5xx statuses, which sends those
                // replies to the catch block.
                using (var response = req.GetResponse() as HttpWebResponse)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        if (Config.Debug)
                        {
                            var debugResponse = reader.ReadToEnd();
                            Debug.Write(debugResponse);
                            return debugResponse;
                        }
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (WebException webex)
            {
                // No response object means the server was never reached, for example after a DNS
                // failure, refused connection or timeout, so a fixed Errors object with code 11 is
                // returned in the shape ValidateResponse expects.
                if (webex.Response == null)
                {
                    if (Config.Debug)
                    {
                        Mailer.Send(req.RequestUri.AbsoluteUri, data, "API is currently unavailable", webex);
                    }

                    return JsonConvert.SerializeObject(new { Errors = new List<ApiError>() { new ApiError(11, "API is currently unavailable") } });
                }

                // The error reply's body is returned like a success reply, so the caller learns of
                // the failure only from its content, for example through ValidateResponse.
                using (var response = webex.Response as HttpWebResponse)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var responseString = reader.ReadToEnd();

                        if (Config.Debug)
                        {
                            Mailer.Send(req.RequestUri.AbsoluteUri, data, responseString, webex);
                        }

                        return responseString;
                    }
                }
            }
        }
    }
}
