/*
 * Main sends the same two requests through each client, then passes each reply, its validity and
 * its flattened error list to Print, which writes one compact JSON line and one verdict line.
 * ValidateResponse fills the error list through its out parameter, and that list is read only
 * afterwards.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using Exposure.Api.Models;
using Tournaments.API.Models;

namespace Example
{
    /// <summary>
    /// Makes each client from its section of App.config, sends one GET with data and one POST with
    /// a JSON body, and prints each reply and whether ValidateResponse accepts it.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Query mixes a plain string with an array; the client tests expect an array like this to
        /// arrive at the server as the single value "1,2".
        /// </summary>
        private static readonly JObject Query = new JObject { { "Name", "Spring Cup" }, { "Ids", new JArray(1, 2) } };
        private static readonly JObject Body = new JObject { { "Name", "Spring Cup" }, { "Teams", 8 } };

        public static void Main()
        {
            var tournaments = new TournamentsAPI();
            // Both requests are sent while the array is built, so both have finished before the
            // first reply is printed.
            foreach (var reply in new[] { tournaments.GetRequest("/events", Query), tournaments.PostRequest("/events", Body) })
            {
                IEnumerable<Tournaments.API.Models.ApiError> errors;
                // C# evaluates arguments left to right, so ValidateResponse assigns errors before
                // the Select lambda captures it.
                Print("Tournaments", reply, tournaments.ValidateResponse(reply, out errors), errors.Select(e => e.Code + " " + e.Message));
            }

            var exposure = new ExposureApi();
            foreach (var reply in new[] { exposure.GetRequest("/events", Query), exposure.PostRequest("/events", Body) })
            {
                IEnumerable<Exposure.Api.Models.ApiError> errors;
                // This is the same pattern as above, but with the Exposure client's own ApiError
                // type, which is why the variable is declared again.
                Print("Exposure", reply, exposure.ValidateResponse(reply, out errors), errors.Select(e => e.Code + " " + e.Message));
            }
        }

        private static void Print(string client, JObject reply, bool valid, IEnumerable<string> errors)
        {
            Console.WriteLine(client + ": " + reply.ToString(Formatting.None));
            // string.Join enumerates the lazy Select only in the invalid branch, so a valid reply
            // never touches the error list.
            Console.WriteLine(valid ? "  valid" : "  invalid: " + string.Join("; ", errors));
        }
    }
}
