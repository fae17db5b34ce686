/*
 * WCF clients of the running service and a scanner registered for the tests as a user would
 * register one (Create, Connect, Save), removed again when the tests end.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Jobs.Tests
{
    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<Service>
    {
    }

    public class Service : IDisposable
    {
        private static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";

        public readonly IScannerManager Scanners = Open<IScannerManager>("ScannerManager");
        public readonly IJobManager Jobs = Open<IJobManager>("JobManager");
        public readonly IDocumentCaptureService Dcps = Open<IDocumentCaptureService>("DocumentCaptureService");
        public readonly ScannerInfo Scanner;

        public Service()
        {
            // A run that was cut short leaves its scanner behind; an unknown address gives a
            // record with an empty id, which Remove passes over.
            Scanners.Remove(Scanners.GetScannerByAddress("127.0.0.44"));
            ScannerInfo scanner = Scanners.Create();
            scanner.Name = "jobs-tests";
            scanner.Address = "127.0.0.44";
            scanner.DriverName = Scanners.GetInstalledDriver()[0];
            Scanner = Scanners.Connect(scanner);
            Scanners.Save(Scanner);
        }

        public static T Open<T>(string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(BaseAddress + name)).CreateChannel();
        }

        /// <summary>
        /// The data contract's XML, to compare what was sent with what is read back.
        /// </summary>
        public static string Xml(object value)
        {
            using (StringWriter text = new StringWriter())
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(text))
            {
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
                writer.Flush();
                return text.ToString();
            }
        }

        public void Dispose()
        {
            Scanners.Remove(Scanners.GetScannerById(Scanner.Id));
        }
    }
}
