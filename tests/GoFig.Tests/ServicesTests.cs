/*
 * Opens the hosting program's XML and REST services on a free loopback port, backed by a
 * dictionary holding colour = blue, and calls each service as a client. xUnit makes a new instance
 * for each test, so the constructor and Dispose open and close the hosts around every test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using GoFig.Services.Hosting;
using Xunit;

namespace GoFig.Tests
{
    /// <summary>
    /// The XML (SOAP) and REST (JSON) setting services, through the hosts that the
    /// hosting program opens on a loopback port of this test's own.
    /// </summary>
    public class ServicesTests : IDisposable
    {
        private readonly Uri _baseAddress;
        private readonly ServiceHost[] _hosts;

        public ServicesTests()
        {
            // Port 0 lets the system pick a free port. The listener stops so the hosts can bind
            // it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // Located before the hosts open, so both services read this dictionary.
            GoFigure.LocateUsing(new GoFigureDictionaryProvider(new Dictionary<string, object> { { "colour", "blue" } }));
            _baseAddress = new Uri(string.Format(CultureInfo.InvariantCulture, "http://localhost:{0}/", port));
            _hosts = Program.OpenHosts(_baseAddress);
        }

        public void Dispose()
        {
            foreach (var host in _hosts)
                host.Close();
        }

        [Fact]
        public void XmlServiceAnswersTheSettingAsXml()
        {
            var factory = new ChannelFactory<IGoFigureXmlService>(new BasicHttpBinding(),
                                                                  new EndpointAddress(new Uri(_baseAddress, "xml")));
            var service = factory.CreateChannel();

            // The SOAP Get returns the setting as XML text, hence the Deserialize. A missing
            // setting gives null.
            Assert.Equal("blue", GoFigure.XML.Deserialize<string>(service.Get("colour")));
            Assert.Null(service.Get("missing"));
            factory.Close();
        }

        [Fact]
        public void RestServiceAnswersTheSettingAsJson()
        {
            using (var client = new WebClient())
            {
                // The body is the JSON text of a string that itself holds the JSON "blue". A
                // missing setting gives the literal null.
                Assert.Equal("\"\\\"blue\\\"\"", client.DownloadString(new Uri(_baseAddress, "rest/colour")));
                Assert.Equal("null", client.DownloadString(new Uri(_baseAddress, "rest/missing")));
            }
        }
    }
}
