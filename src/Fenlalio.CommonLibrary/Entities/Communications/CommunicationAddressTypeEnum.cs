/*
 * Sets the kind of a CommunicationAddress; the example gives each organization address
 * Application.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum CommunicationAddressTypeEnum
    {
        Application
    }
}
