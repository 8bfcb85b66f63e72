/*
 * A platform mail that SendMail copies into a System.Net.Mail message. Receivers and Attachments
 * start empty and have no setter, so callers fill them in place.
 */
using System.Collections.Generic;

namespace Fenlalio.CommonLibrary.Entities.Messages
{
    public class MailMessage
    {
        public MailContact Sender { get; set; }
        public List<MailContact> Receivers { get; } = new List<MailContact>();
        public List<MailAttachment> Attachments { get; } = new List<MailAttachment>();
        public string Subject { get; set; }
        public MailPriorityEnum Priority { get; set; }
        public string Body { get; set; }
    }
}
