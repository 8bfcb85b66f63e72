using System;
using System.IO;

namespace Fenlalio.CommonLibrary.Common
{
    /// <summary>
    /// Settings of the platform. Each outside service and folder is read from an environment
    /// variable; the defaults point at this machine, where stubs/Gateways stands in for the services.
    /// </summary>
    public static class CommonSettings
    {
        public const string ApplicationName = "NextWay Platform";
        public const string SystemUserCode = "SYSTEM";
        public const string SystemCompanyCode = "NEXTWAY";

        public static readonly string SmsGatewayUrl = Read("NEXTWAY_SMS_URL", "http://localhost:5080/sms");
        public static readonly string RecipientsPlatformUrl = Read("NEXTWAY_NIE_URL", "http://localhost:5080/nie");
        public static readonly string BASEUrl = Read("NEXTWAY_BASE_URL", "http://localhost:5080/base");
        public static readonly string INCMUrl = Read("NEXTWAY_INCM_URL", "http://localhost:5080/incm");
        public static readonly string MailPickupFolder = Read("NEXTWAY_MAIL_PICKUP", Path.Combine(AppContext.BaseDirectory, "MailPickup"));
        public static readonly string FileStoreFolder = Read("NEXTWAY_FILE_STORE", Path.Combine(AppContext.BaseDirectory, "FileStore"));

        private static string Read(string variable, string defaultValue)
        {
            return Environment.GetEnvironmentVariable(variable) ?? defaultValue;
        }
    }
}
