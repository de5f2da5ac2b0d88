/*
 * Holds the fixed default API address plus static settings read once from appSettings when the
 * class is first used; Debug is false when its key is missing.
 */
using System;
using System.Configuration;

namespace Exposure.Api.Utils
{
    public class Config
    {
        public static readonly string ApiUrl = "https://basketball.miviria.com/api/v1";
        public static readonly bool Debug = Convert.ToBoolean(ConfigurationManager.AppSettings["Debug"]);
        public static readonly string SiteName = ConfigurationManager.AppSettings["SiteName"];

        public class Email
        {
            public static readonly string NoReplyEmail = ConfigurationManager.AppSettings["NoReplyEmail"];
            public static readonly string DefaultEmail = ConfigurationManager.AppSettings["DefaultEmail"];
        }
    }
}
