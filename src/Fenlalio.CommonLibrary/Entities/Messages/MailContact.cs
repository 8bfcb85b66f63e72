/*
 * Holds one mail address; SendMail turns it into a System.Net.Mail address.
 */
namespace Fenlalio.CommonLibrary.Entities.Messages
{
    public class MailContact
    {
        public string EmailAddress { get; set; }
    }
}
