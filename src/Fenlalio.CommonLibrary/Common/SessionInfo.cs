/*
 * Says who acts and for which company; SMS and NIE requests carry both.
 */
namespace Fenlalio.CommonLibrary.Common
{
    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }
}
