/*
 * Sets whether a send asks for acknowledgement; None turns off delivery reports and read receipts.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum AcknowledgeTypeEnum
    {
        None,
        ReceivedInRecipientPlatformAndDelivered
    }
}
