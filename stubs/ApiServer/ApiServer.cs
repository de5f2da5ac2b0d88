// Stand-in for the web API server that both clients call, which can't be had here. It checks the
// signature of every request the way the clients make it and echoes what came; it has no routes
// and holds no data.
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _apiKey;
        private readonly string _secretKey;

        /// <summary>
        /// Constructs a server for one prefix such as "http://127.0.0.1:5080/" and one key pair
        /// </summary>
        public ApiServer(string prefix, string apiKey, string secretKey)
        {
            _listener.Prefixes.Add(prefix);
            _apiKey = apiKey;
            _secretKey = secretKey;
        }

        /// <summary>
        /// Starts listening and answers requests on a background thread until disposed
        /// </summary>
        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                Answer(context);
            }
        }

        /// <summary>
        /// Echoes the request as one JSON object; a missing or wrong signature adds the Errors
        /// list and status 401
        /// </summary>
        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var query = new JObject();
            foreach (string name in request.QueryString)
            {
                query[name] = request.QueryString[name];
            }

            var path = request.Url.LocalPath;
            var reply = new JObject
            {
                { "Method", request.HttpMethod },
                { "Path", path },
                { "Query", query },
                { "Body", body.Length > 0 ? JToken.Parse(body) : JValue.CreateNull() }
            };

            if (request.Headers["Authentication"] != Authentication(request.HttpMethod, request.Headers["Timestamp"], path))
            {
                context.Response.StatusCode = 401;
                reply["Errors"] = new JArray(new JObject { { "Code", 401 }, { "Message", "Invalid signature" } });
            }

            var bytes = Encoding.UTF8.GetBytes(reply.ToString());
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The Authentication header a client with this key pair sends: the key, a dot and the
        /// base64 HMAC-SHA256 of the upper-cased "ApiKey&amp;VERB&amp;timestamp&amp;path"
        /// </summary>
        private string Authentication(string verb, string timestamp, string path)
        {
            var message = string.Join("&", _apiKey, verb, timestamp, path).ToUpperInvariant();
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_secretKey)))
            {
                return _apiKey + "." + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(message)));
            }
        }

        /// <summary>
        /// ApiServer.exe &lt;prefix&gt; &lt;apiKey&gt; &lt;secretKey&gt;: serves until stopped
        /// </summary>
        public static void Main(string[] args)
        {
            using (var server = new ApiServer(args[0], args[1], args[2]))
            {
                server.Start();
                Console.WriteLine("API stand-in listening on " + args[0]);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
