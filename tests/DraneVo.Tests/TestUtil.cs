using System.Net;
using System.Net.Sockets;
using DraneVo.License;
using Xunit;

// The tests share the registry and LicenseManager.Instance, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DraneVo.Tests
{
    static class TestUtil
    {
        internal static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A machine with no stored state, loaded as the program loads it at start.
        internal static void FreshMachine()
        {
            LicenseManager.Instance.DeleteLicense();
            LicenseManager.Instance.Load();
        }
    }
}
