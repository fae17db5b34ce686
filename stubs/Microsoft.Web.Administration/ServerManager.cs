/*
 * Stand-in for the IIS administration library (Microsoft.Web.Administration). ServerManager reads
 * the sites of a configuration file shaped like the sites section of IIS's applicationHost.config:
 * configuration/system.applicationHost/sites/site(name)/application(path, applicationPool)/
 * virtualDirectory(path, physicalPath) and site/bindings/binding(protocol, bindingInformation).
 * The file is named by the APPLICATIONHOST_CONFIG environment variable, else it is the
 * applicationHost.config beside this assembly. CommitChanges writes the changes back to it.
 */
using System;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        private readonly string configPath;
        private readonly XmlDocument document = new XmlDocument();

        public ServerManager()
        {
            configPath = Environment.GetEnvironmentVariable("APPLICATIONHOST_CONFIG");
            if (String.IsNullOrEmpty(configPath))
            {
                configPath = Path.Combine(Path.GetDirectoryName(typeof(ServerManager).Assembly.Location), "applicationHost.config");
            }
            document.Load(configPath);
            Sites = new SiteCollection(document.SelectNodes("/configuration/system.applicationHost/sites/site"));
        }

        public SiteCollection Sites { get; private set; }

        public void CommitChanges()
        {
            document.Save(configPath);
        }

        public void Dispose()
        {
        }
    }
}
