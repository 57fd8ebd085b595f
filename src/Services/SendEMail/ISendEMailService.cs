namespace SetACL_Studio.Services.SendEMail
{
    /// <summary>
    /// Represents a service that can send emails without a mail client being configured on the machine.
    /// </summary>
    public interface ISendEMailService
    {
        /// <summary>
        /// Creates the email.
        /// </summary>
        /// <param name="subject">The subject.</param>
        /// <param name="body">The body.</param>
        /// <param name="recipientsTo">The recepients.</param>
        /// <param name="recipientsCC">The carbon copy recepients.</param>
        /// <param name="recipientsBCC">The blind carbon copy recepients.</param>
        /// <param name="attachmentFileNames">Specifies the attachments.</param>
        void CreateEMail(string subject, string body, string[] recipientsTo, string[] recipientsCC, string[] recipientsBCC, string[] attachmentFileNames);
    }
}
