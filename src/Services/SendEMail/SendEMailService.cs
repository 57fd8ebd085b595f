/*
 * Prepares an e-mail without needing a configured mail client API: the message is written as an
 * unsent .eml file (System.Net.Mail, pickup directory delivery) into a new temporary folder and
 * opened through the shell, so that the user's mail program shows it ready to send.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using SetACL_Studio.Models;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;

namespace SetACL_Studio.Services.SendEMail
{
    /// <summary>
    /// Registered by ServiceInjector as the ISendEMailService.
    /// </summary>
    public class SendEMailService : ISendEMailService
    {
        /// <summary>
        /// Writes the message to a .eml file marked as unsent and opens it with the program
        /// registered for .eml files. Null recipient or attachment lists are treated as empty.
        /// </summary>
        public void CreateEMail(string subject, string body, string[] recipientsTo, string[] recipientsCC, string[] recipientsBCC, string[] attachmentFileNames)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            using (var message = new MailMessage())
            {
                message.Subject = subject;
                message.Body = body;

                if (recipientsTo != null) foreach (string recipient in recipientsTo) message.To.Add(recipient);
                if (recipientsCC != null) foreach (string recipient in recipientsCC) message.CC.Add(recipient);
                if (recipientsBCC != null) foreach (string recipient in recipientsBCC) message.Bcc.Add(recipient);
                if (attachmentFileNames != null) foreach (string fileName in attachmentFileNames) message.Attachments.Add(new Attachment(fileName));

                // SmtpClient needs a sender; the mail program replaces it with the user's account
                // when it opens the unsent message.
                message.From = message.To.Count > 0 ? message.To[0] : new MailAddress("unknown@unknown.invalid");

                // Tells the mail program to open the message for editing and sending.
                message.Headers.Add("X-Unsent", "1");

                using (var client = new SmtpClient())
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = folder;
                    client.Send(message);
                }
            }

            // The folder is new, so the only file in it is the message just written.
            string emlFile = Directory.GetFiles(folder, "*.eml")[0];

            try
            {
                Process.Start(new ProcessStartInfo(emlFile) { UseShellExecute = true });
            }
            catch (SystemException exception)
            {
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "Opening the e-mail '" + emlFile + "' failed with " + exception.Message }));
            }
        }
    }
}
