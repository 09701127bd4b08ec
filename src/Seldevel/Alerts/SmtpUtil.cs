/*
 * Sends one email through an SMTP server using MailKit and MimeKit. SendEmail checks the settings,
 * then builds a MIME message with a text body, an optional HTML body and attachments. It connects,
 * optionally authenticates and sends under one 15 second cancellation token, and reports problems
 * as a plain Exception with a readable message.
 */
using MailKit.Net.Smtp;
using MimeKit;
using Seldevel.Settings.Server;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Text;

namespace Seldevel.Alerts
{
    public static class SmtpUtil
    {
        /// <summary>
        /// Accepts the server certificate only when no SSL policy errors were reported, so a
        /// self-signed or mismatched certificate makes the connection fail.
        /// </summary>
        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
            sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;


        public async static Task SendEmail(EmailSettings emailSettings, string to, string subject, string body, string htmlBody, IEnumerable<SmtpAttachment> attachments = null)
        {
            if (string.IsNullOrEmpty(emailSettings.ReturnAddress))
                throw new Exception("Return Address is required to send email alerts");

            var message = new MimeMessage();

            InternetAddress returnAddress;
            if (!InternetAddress.TryParse(Encoding.UTF8.GetBytes(emailSettings.ReturnAddress), out returnAddress))
                throw new Exception($"The defined return address '{emailSettings.ReturnAddress}' is not a valid email address");

            if (string.IsNullOrEmpty(emailSettings.SmtpServer))
                throw new Exception("Smtp Server Address is required to send email alerts");

            message.From.Add(returnAddress);
            message.ReplyTo.Add(returnAddress);

            // Recipients may be separated by semicolons or commas, and empty pieces are dropped,
            // so two addresses joined by ";;" give two recipients; a single invalid piece aborts
            // the whole send.
            foreach (var address in to.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                InternetAddress recipient;
                if (InternetAddress.TryParse(address, out recipient))
                    message.To.Add(recipient);
                else
                    throw new Exception($"The email address '{address}' defined to recieve the alert is not a valid email address");
            }

            message.Subject = subject;

            var bodyBuilder = new BodyBuilder();
            bodyBuilder.TextBody = body;
            if (htmlBody != null)
                bodyBuilder.HtmlBody = htmlBody;

            if (attachments != null)
            {
                foreach (var attachment in attachments)
                    bodyBuilder.Attachments.Add(attachment.FileName, attachment.DataStream).ContentId = attachment.FileName;
            }

            message.Body = bodyBuilder.ToMessageBody();

            try
            {
                // The 15 second token covers connect, authentication and send; disconnect uses
                // CancellationToken.None so that an expired token cannot cut it short.
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(15));
                using (var client = new SmtpClient())
                {
                    client.ServerCertificateValidationCallback = ValidateServerCertificate;

                    var token = cts.Token;
                    // UseStartTls connects in plain text and upgrades with STARTTLS; otherwise TLS
                    // starts at once on connect, so the configured port must match the chosen
                    // mode.
                    await client.ConnectAsync(emailSettings.SmtpServer, emailSettings.ServerPort, emailSettings.UseStartTls ? MailKit.Security.SecureSocketOptions.StartTls : MailKit.Security.SecureSocketOptions.SslOnConnect, token);
                    // XOAUTH2 is removed after connecting, once the server's advertised mechanisms
                    // are known, so username and password login does not pick OAuth.
                    client.AuthenticationMechanisms.Remove("XOAUTH2");

                    if (emailSettings.UseSmtpAuth)
                    {
                        if (string.IsNullOrEmpty(emailSettings.SmtpServerUsername) && string.IsNullOrEmpty(emailSettings.SmtpServerPassword))
                            throw new Exception("Smtp Auth is enabled but username or password is not specified");

                        await client.AuthenticateAsync(emailSettings.SmtpServerUsername, emailSettings.SmtpServerPassword, token);
                    }

                    await client.SendAsync(message, token);
                    await client.DisconnectAsync(true, CancellationToken.None);
                }
            }
            catch (OperationCanceledException)
            {
                throw new Exception("The mail server did not respond in a timely manner. Check the configured ports and Issue this test again or re-configure the server's email settings");
            }
        }
    }
}
