/*
 * Gives the whole test run one portal on one loopback port. Api.BaseUrl is asserted on every Up,
 * so a program that had already read another setting fails at once.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ObdeLor.PortalStandIn;
using Xunit;

namespace ObdeLor.OfficeTrainer.Tests
{
    // Runs stubs/Server in this process on a free loopback port and points the program at it
    // through settings.txt, before the program's first request.
    internal static class StandIn
    {
        static Portal _p;
        static int _port;

        public static void Up()
        {
            if (_port == 0)
            {
                var l = new TcpListener(IPAddress.Loopback, 0);
                // Binding port 0 lets the OS choose a free port; the listener is stopped at once
                // so the Portal can take it.
                l.Start(); _port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObdeLor");
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "settings.txt"), "server=http://127.0.0.1:" + _port + "/office/api\n");
            }
            Assert.Equal("http://127.0.0.1:" + _port + "/office/api", Api.BaseUrl);
            if (_p != null) return;
            string here = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            _p = new Portal(_port, Path.Combine(here, "data"), Path.Combine(Environment.GetEnvironmentVariable("HOME"), "portal-state"));
            _p.Start();
        }

        public static void Down()
        {
            // Calling Up first makes sure there is a portal to dispose.
            Up();
            _p.Dispose();
            _p = null;
        }
    }
}
