// Stands in for the IIS host that the services' AspNetCompatibilityRequirements point at: Debian's
// ASP.NET host does not start here, so this program opens the services with WCF's own hosts.
namespace GoFig.Services.Hosting
{
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    public static class Program
    {
        public const string DefaultBaseAddress = "http://localhost:8080/";

        /// <summary>
        /// Serves the first argument's base address, or the default one, until Enter is pressed.
        /// </summary>
        public static void Main(string[] args)
        {
            var baseAddress = new Uri(args.Length > 0 ? args[0] : DefaultBaseAddress);

            var hosts = OpenHosts(baseAddress);

            foreach (var host in hosts)
                Console.WriteLine("Serving {0}", host.BaseAddresses[0]);
            Console.WriteLine("Press Enter to stop.");
            Console.ReadLine();

            foreach (var host in hosts)
                host.Close();
        }

        /// <summary>
        /// Opens the XML service (SOAP) at {base}xml and the REST service (JSON) at {base}rest.
        /// </summary>
        public static ServiceHost[] OpenHosts(Uri baseAddress)
        {
            var xmlHost = new ServiceHost(typeof(GoFigureXmlService), new Uri(baseAddress, "xml"));
            xmlHost.AddServiceEndpoint(typeof(IGoFigureXmlService), new BasicHttpBinding(), "");
            xmlHost.Open();

            var restHost = new WebServiceHost(typeof(GoFigureRestService), new Uri(baseAddress, "rest"));
            restHost.Open();

            return new ServiceHost[] { xmlHost, restHost };
        }
    }
}
