using Gateways;
using Microsoft.AspNetCore.Builder;
using NUnit.Framework;

namespace NextWay.Communication.Tests
{
    /// <summary>
    /// Starts the stand-in for the outside services (stubs/Gateways) in the test process before the
    /// tests of this namespace, and stops it after them.
    /// </summary>
    [SetUpFixture]
    public class GatewaysSetUp
    {
        private WebApplication gateways;

        [OneTimeSetUp]
        public void StartGateways()
        {
            gateways = GatewayServer.Start(GatewayServer.DefaultUrl);
        }

        [OneTimeTearDown]
        public void StopGateways()
        {
            gateways.StopAsync().Wait();
        }
    }
}
