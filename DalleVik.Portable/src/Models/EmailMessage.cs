namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Model to hold the details of an email message
    /// </summary>
    public class EmailMessage
    {
        /// <summary>
        /// Gets or sets the recipient's email address
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Gets or sets the subject line.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the message body.
        /// </summary>
        public string Body { get; set; }

    }
}
