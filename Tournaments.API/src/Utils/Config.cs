/*
 * Holds application-wide settings in static read-only fields: the default API base address and
 * appSettings values. Each class reads its values once, on first use, so later appSettings changes
 * are not seen.
 */
using System;
using System.Configuration;

namespace Tournaments.API.Utils
{
    public class Config
    {
        public Config()
        {
        }

        public static readonly string ApiUrl = "http://events-hub.example/api/v1";
        /// <summary>
        /// A missing Debug setting converts to false.
        /// </summary>
        public static readonly bool Debug = Convert.ToBoolean(ConfigurationManager.AppSettings["Debug"]);

        /// <summary>
        /// Variables for the API and Email settings are to be configured here.
        /// </summary>
        public static readonly string SiteName = ConfigurationManager.AppSettings["SiteName"];

        public class Email
        {
            public Email()
            {
            }

            public static readonly string NoReplyEmail = ConfigurationManager.AppSettings["NoReplyEmail"];
            public static readonly string DefaultEmail = ConfigurationManager.AppSettings["DefaultEmail"];
        }
    }
}
