/*
 * Emails an HTML report of a failed API call from Fetcher in debug mode, covering URL, request
 * body, response text, exception message, one stack trace and the exception source.
 */
using System;
using System.Net.Mail;
using System.Text;

namespace Exposure.Api.Utils
{
    public class Mailer
    {
        /// <summary>
        /// Sends only when a no-reply sender and a default recipient are configured; any SMTP
        /// failure is swallowed so reporting an error never throws into the caller.
        /// </summary>
        public static void Send(string url, string request, string response, Exception exception)
        {
            var fromSite = Config.Email.NoReplyEmail;
            var toSite = Config.Email.DefaultEmail;
            if (!string.IsNullOrEmpty(fromSite) && !string.IsNullOrEmpty(toSite))
            {
                var message = new MailMessage(fromSite, toSite)
                {
                    Subject = "Exposure - API Error"
                };

                StringBuilder mailbody = new StringBuilder();
                // Each line ends in <br /> because the body is sent as HTML, where plain newlines
                // would not break lines.
                mailbody.AppendLine("<strong>Url: </strong>" + url + "<br />");
                mailbody.AppendLine("<strong>Request: </strong>" + request + "<br />");
                mailbody.AppendLine("<strong>Response: </strong>" + response + "<br />");
                // The exception must be non-null, since its Message, stack trace and Source are
                // all read.
                mailbody.AppendLine("<strong>Exception: </strong>" + exception.Message + "<br /><br />");
                // The inner exception's stack trace replaces the outer one when there is one, so
                // only one trace is included.
                mailbody.AppendLine((exception.InnerException != null ? exception.InnerException.StackTrace : exception.StackTrace) + "<br /><br />");
                mailbody.AppendLine(exception.Source + "<br />");

                message.Body = mailbody.ToString();
                message.IsBodyHtml = true;

                // A SmtpClient made without arguments takes its host, port and credentials from
                // the application's mailSettings configuration.
                var client = new SmtpClient();
                try
                {
                    client.Send(message);
                }
                catch
                {
                }
                finally
                {
                    // Both are disposed even when sending fails, which releases the SMTP
                    // connection and the message resources.
                    client.Dispose();
                    message.Dispose();
                }
            }
        }
    }
}
