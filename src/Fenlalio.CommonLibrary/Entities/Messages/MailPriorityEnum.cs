/*
 * Sets mail priority; SendMail maps each name to the same-named System.Net.Mail.MailPriority.
 */
namespace Fenlalio.CommonLibrary.Entities.Messages
{
    public enum MailPriorityEnum
    {
        Low,
        Normal,
        High
    }
}
