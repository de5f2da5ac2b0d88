/*
 * These xUnit tests drive the Exposure client against the shared Servers fixture, both as
 * configured from App.config and with an explicit url, key and secret. They check what the server
 * echoes back, what ValidateResponse accepts, the error code and message reported for a bad
 * signature or an unreachable host, and the alert mail that follows. Every class in the "Servers"
 * collection shares one fixture instance, and xUnit does not run those classes in parallel.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using Exposure.Api.Configuration;
using Exposure.Api.Models;
using Exposure.Api.Utils;
using Xunit;

namespace Tests
{
    [Collection("Servers")]
    public class ExposureApiTests
    {
        /// <summary>
        /// Mailed matches a received mail on this subject together with the requested url.
        /// </summary>
        private const string Subject = "Exposure - API Error";
        private static readonly JObject Body = new JObject { { "Name", "Spring Cup" }, { "Teams", 8 } };
        private readonly Servers _servers;

        public ExposureApiTests(Servers servers)
        {
            _servers = servers;
        }

        [Fact]
        public void ConfiguredClientSendsSignedGetWithQueryString()
        {
            var api = new ExposureApi();
            // The ampersand in "A & B" must be escaped, or it would split the value into an extra
            // query parameter.
            var reply = api.GetRequest("/events", new JObject { { "Name", "A & B" }, { "Ids", new JArray(1, 2) } });

            IEnumerable<ApiError> errors;
            Assert.True(api.ValidateResponse(reply, out errors));
            Assert.Empty(errors);
            Assert.Equal("GET", (string)reply["Method"]);
            // The echoed path keeps the /api/v1 prefix of the configured url before the request
            // path.
            Assert.Equal("/api/v1/events", (string)reply["Path"]);
            Assert.Equal("A & B", (string)reply["Query"]["Name"]);
            Assert.Equal("1,2", (string)reply["Query"]["Ids"]);

            // A config file with no section leaves the built-in address in place.
            Assert.Equal(Config.ApiUrl, Servers.WithoutSection(typeof(ExposureConfigurationSection), () => new ExposureApi().Url));
        }

        [Fact]
        public void PostPutAndDeleteSendJsonBody()
        {
            var api = new ExposureApi();
            // Each verb is sent twice: the JObject overload returns a parsed reply and the string
            // overload returns raw JSON. Both must echo the same method and body, and DELETE
            // carries a body too.
            foreach (var sent in new[]
            {
                new { Method = "POST", Reply = api.PostRequest("/events", Body), Json = api.PostRequest("/events", Body.ToString()) },
                new { Method = "PUT", Reply = api.PutRequest("/events", Body), Json = api.PutRequest("/events", Body.ToString()) },
                new { Method = "DELETE", Reply = api.DeleteRequest("/events", Body), Json = api.DeleteRequest("/events", Body.ToString()) }
            })
            {
                IEnumerable<ApiError> errors;
                Assert.True(api.ValidateResponse(sent.Json, out errors));
                foreach (var reply in new[] { sent.Reply, JObject.Parse(sent.Json) })
                {
                    Assert.Equal(sent.Method, (string)reply["Method"]);
                    // DeepEquals compares structure, so the indentation of Body.ToString() does
                    // not matter.
                    Assert.True(JToken.DeepEquals(Body, reply["Body"]));
                }
            }
        }

        [Fact]
        public void WrongSecretGivesApiErrorAndMail()
        {
            // The url and key are correct, but the wrong secret gives a signature that the server
            // rejects with a 401 Errors entry.
            var api = new ExposureApi(Servers.Url, Servers.ApiKey, "wrong-secret");

            AssertError(401, "Invalid signature", api.GetRequest("/wrong-secret", new JObject()));
            Assert.True(_servers.Mailed(Subject, Servers.Url + "/wrong-secret"));
        }

        [Fact]
        public void UnreachableApiGivesError11()
        {
            // ClosedUrl frees the port before returning it, so the connection is refused and the
            // client reports error 11.
            var api = new ExposureApi(Servers.ClosedUrl(), Servers.ApiKey, "test-secret");

            AssertError(11, "API is currently unavailable", api.GetRequest("/events", new JObject()));
        }

        [Fact]
        public void SecureRequestGoesToHttpsUrl()
        {
            // Passing true switches the configured url to https on the same port. The fixture
            // listens only for plain http there, so the request fails with 11, and the mailed url
            // shows the https scheme.
            AssertError(11, "API is currently unavailable", new ExposureApi().GetRequest("/secure", new JObject(), true));
            Assert.True(_servers.Mailed(Subject, "https://127.0.0.1:5081/api/v1/secure"));
        }

        [Fact]
        public void FetcherSendsUnsignedRequests()
        {
            // Fetcher sends only these headers and no Authentication header, so the server cannot
            // match a signature.
            var headers = new NameValueCollection { { "Timestamp", "unsigned" } };

            // The JSON is turned into query parameters, with the number 1 becoming "1" and the
            // array [1,2] becoming "1,2".
            var get = JObject.Parse(Fetcher.Get(Servers.Url + "/fetch", "{\"a\":1,\"ids\":[1,2]}", headers));
            Assert.Equal("1", (string)get["Query"]["a"]);
            Assert.Equal("1,2", (string)get["Query"]["ids"]);
            var post = JObject.Parse(Fetcher.Post(Servers.Url + "/fetch", Body.ToString(), headers));
            Assert.Equal("POST", (string)post["Method"]);
            Assert.True(JToken.DeepEquals(Body, post["Body"]));
            // An unsigned request is still echoed in full; the server only adds the 401 error.
            Assert.Equal(401, (int)post["Errors"][0]["Code"]);
        }

        /// <summary>
        /// Validation uses a fresh configured client, so the check depends only on the reply, and
        /// exactly one error must be reported.
        /// </summary>
        private static void AssertError(int code, string message, JObject reply)
        {
            IEnumerable<ApiError> errors;
            Assert.False(new ExposureApi().ValidateResponse(reply, out errors));
            var error = Assert.Single(errors);
            Assert.Equal(code, error.Code);
            Assert.Equal(message, error.Message);
        }
    }
}
