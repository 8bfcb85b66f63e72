/*
 * Holds the client application's name and time for a business transaction.
 */
using System;

namespace Fenlalio.CommonLibrary.Common
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
    }
}
