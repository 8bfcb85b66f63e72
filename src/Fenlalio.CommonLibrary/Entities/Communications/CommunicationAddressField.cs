/*
 * Holds one named value of an address; OrganizationCode holds the organization sent in NIE
 * requests.
 */
namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public class CommunicationAddressField
    {
        public AddressFieldNameEnum Name { get; set; }
        public string Value { get; set; }
    }
}
