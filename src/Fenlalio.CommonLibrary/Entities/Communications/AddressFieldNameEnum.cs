/*
 * Names the kind of a CommunicationAddressField; ClientDispatcher looks up OrganizationCode.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public enum AddressFieldNameEnum
    {
        OrganizationCode
    }
}
