using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LicenseService;
using MelbeNix.Licensing;
using Xunit;

namespace Daldevik.Tests.Licensing
{
    public class LicensingTests
    {
        const string ValidationKey = "test-validation-key";
        const string DemoKey = "test-demo-key";

        internal static string FreeServiceUrl(out string prefix)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            prefix = "http://127.0.0.1:" + port + "/";
            return prefix + "service.asmx";
        }

        [Fact]
        public void Status_RefusesAndIsNoDemo()
        {
            var lic = new Licenca();
            Assert.False(lic.Status(ValidationKey, DemoKey, 0));
            Assert.False(lic.IsDemoLicense);
        }

        [Fact]
        public void TryActivateLic_ReadsLicFileAndIsRefusedByTheService()
        {
            string url = FreeServiceUrl(out string prefix);
            string licFile = Path.GetTempFileName();
            File.WriteAllLines(licFile, new[] { "Name=Ana", "Email=ana@example.org", "Company=Firm", "Serial=ABC-123" });
            using (var service = new LicenseServer(prefix, "1.0"))
            {
                var lic = new Licenca { Url = url };
                Assert.False(lic.TryActivateLic(licFile, ValidationKey, DemoKey, 1));
                Assert.Contains("ABC-123", service.LastActivationInput);
                Assert.Contains("Ana;~;Firm;~;ana@example.org;~;1", service.LastActivationInput);
            }
        }

        [Fact]
        public void GetVersions_FromServiceAndAllNullWhenDown()
        {
            string url = FreeServiceUrl(out string prefix);
            using (new LicenseServer(prefix, "2.1", "3.2", "4.3", "5.4"))
            {
                var v = new Licenca { Url = url }.GetVersions();
                Assert.Equal(new[] { "2.1", "3.2", "4.3", "5.4" }, new[] { v.RevitToolkit, v.CivilToolkit, v.AcadToolkit, v.SignsAndStripes });
            }
            var down = VersionsModel.GetVersions(url);
            Assert.Null(down.RevitToolkit);
            Assert.Null(down.AcadToolkit);
        }

        [Fact]
        public void Worker_StatusForInvalidLicenceAndInvalidData()
        {
            string url = FreeServiceUrl(out string prefix);
            var worker = new Worker(ValidationKey, DemoKey, url, null, 1);
            Assert.Equal("Status: Invalid License!", worker.Status);
            worker.Name = "Ana";
            worker.Company = "Firm";
            worker.Email = "no-at-sign";
            worker.Serial = "ABC-123";
            worker.Activate(true);
            Assert.Equal("Data not valid, please check that you specified correct information.", worker.Status);
            Assert.False(worker._bw.IsBusy);
        }
    }
}
