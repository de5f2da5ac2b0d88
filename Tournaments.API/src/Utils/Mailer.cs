using System;
using System.Net.Mail;
using System.Text;

namespace Tournaments.API.Utils
{
    public class Mailer
    {
        /// <summary>
        /// Sends email to the administrator when messages and exceptions and returned from the API
        /// </summary>
        /// <param name="url"></param>
        /// <param name="request"></param>
        /// <param name="response"></param>
        /// <param name="exception"></param>
        public static void Send(string url, string request, string response, Exception exception)
        {
            // Mail is sent only when a sender and a recipient address are configured; with no
            // NoReplyEmail or DefaultEmail this method does nothing.
            if (!string.IsNullOrEmpty(Config.Email.NoReplyEmail) && !string.IsNullOrEmpty(Config.Email.DefaultEmail))
            {
                var email = new MailMessage(Config.Email.NoReplyEmail, Config.Email.DefaultEmail)
                {
                    Subject = "Courtside - API Error"
                };
                var body = new StringBuilder();
                body.AppendLine("<strong>Url: </strong>" + url + "<br />");
                body.AppendLine("<strong>Request: </strong>" + request + "<br />");
                body.AppendLine("<strong>Response: </strong>" + response + "<br />");
                body.AppendLine("<strong>Exception: </strong>" + exception.Message + "<br /><br />");
                // When there is an inner exception its stack trace is reported instead of the
                // outer one, so the outer trace is dropped.
                body.AppendLine((exception.InnerException != null ? exception.InnerException.StackTrace : exception.StackTrace) + "<br /><br />");
                body.AppendLine(exception.Source + "<br />");
                email.Body = body.ToString();
                email.IsBodyHtml = true;

                // SmtpClient built with no arguments takes its host and port from the
                // application's mail settings.
                var smtp = new SmtpClient();
                // Any sending failure is swallowed so that error reporting never throws into the
                // request path.
                try
                {
                    smtp.Send(email);
                }
                catch
                {
                }
                finally
                {
                    smtp.Dispose();
                    email.Dispose();
                }
            }
        }
    }
}
