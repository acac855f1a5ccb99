/*
 * Sends an HTML, UTF-8 email over SMTP with optional CC recipients and file attachments. SendEmail
 * builds the message, splits the server setting into host and optional port, and calls
 * InitializeSMTPCredential to apply credentials and SSL from app settings before sending. Failures
 * from either step are rethrown as an Exception carrying a localized message, with the original as
 * its inner exception.
 */
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Security.Interface;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

namespace VELTATIA.TRS.API.Viewer.Plugin.Helper
{
    public class SendEmailHelper
    {
        public static void SendEmail(string smtpServer, string senderAddr, string senderName, string subject, string msgText, List<string> filePaths, List<string> listEmailTo, List<string> listEmailCc, IStringLocalizer ViewerLocalizer)
        {
            try
            {
                MailAddress mailSender = new(senderAddr, senderName);
                MailMessage msgMail = new()
                {
                    From = mailSender,
                    Subject = subject,
                    BodyEncoding = Encoding.UTF8,
                    IsBodyHtml = true,
                    Body = msgText
                };
                // Blank or whitespace entries are skipped. A malformed address makes Add throw
                // FormatException, which the outer catch wraps.
                foreach (string emailTo in listEmailTo)
                {
                    if (!string.IsNullOrWhiteSpace(emailTo))
                    {
                        msgMail.To.Add(emailTo);
                    }
                }
                if (listEmailCc.Count > 0)
                {
                    foreach (string emailCc in listEmailCc)
                    {
                        if (!string.IsNullOrWhiteSpace(emailCc))
                        {
                            msgMail.CC.Add(emailCc);
                        }
                    }
                }
                if (filePaths.Count > 0)
                {
                    foreach (string filePath in filePaths)
                    {
                        // Paths that are empty or point to no existing file are skipped silently
                        // instead of failing the send.
                        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            Attachment attachment = new(filePath);
                            msgMail.Attachments.Add(attachment);
                        }
                    }
                }
                

                // Splits at the first colon only: "smtphost:587" gives host "smtphost" and port
                // 587, while "smtphost" alone keeps SmtpClient's default port.
                var SMTPServerAttrs = smtpServer.Split(":".ToCharArray(), 2);

                var client = new SmtpClient(SMTPServerAttrs[0]);
                InitializeSMTPCredential(client, ViewerLocalizer);

                if (SMTPServerAttrs.Length > 1)
                {
                    try
                    {
                        // A non-numeric port, or one with a second colon such as "h:25:x", throws
                        // FormatException and gets the config message, which the outer catch then
                        // wraps in the fail message. A number too large for an int throws
                        // OverflowException, which only the outer catch wraps.
                        client.Port = Convert.ToInt32(SMTPServerAttrs[1]);
                    }
                    catch (FormatException ex)
                    {
                        throw new Exception(ViewerLocalizer["Dossier.SendEmailError.Config"], ex);
                    }
                }

                client.Send(msgMail);
                msgMail.Dispose();
                client.Dispose();
            }
            catch (Exception ex)
            {
                throw new Exception(ViewerLocalizer["Dossier.SendEmailError.Fail"], ex);
            }
        }

        public static void InitializeSMTPCredential(SmtpClient client, IStringLocalizer ViewerLocalizer)
        {
            try
            {
                string userName = ConfigurationManager.AppSettings["SMTPUsername"];
                string password = ConfigurationManager.AppSettings["SMTPPassword"];
                if (!string.IsNullOrEmpty(userName)
                    && !string.IsNullOrEmpty(password))
                {
                    // The stored password is decrypted before use. Credentials and SSL are set
                    // only when both user name and password are configured; otherwise the client
                    // keeps its defaults.
                    string passwordDec = CryptographyProvider.InitializeFactories()
                        .ExecuteCreation(CryptographyAlgorithm.DoubleIndirection, password, true).DecryptValue;

                    client.Credentials = new NetworkCredential(userName, passwordDec);

                    bool isEnableSSL = false;
                    // A missing or unparsable EnableSSL value leaves SSL off.
                    bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["EnableSSL"], out isEnableSSL);
                    client.EnableSsl = isEnableSSL;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ViewerLocalizer["Dossier.SendEmailError.Fail"], ex);
            }
        }
    }
}
