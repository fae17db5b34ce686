/*
 * Stand-in for the IIS administration library (Microsoft.Web.Administration): the site, its
 * applications and their virtual directories, each a view over its element of the file that
 * ServerManager read.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public sealed class SiteCollection : IEnumerable<Site>
    {
        private readonly List<Site> sites;

        internal SiteCollection(XmlNodeList nodes)
        {
            sites = nodes.Cast<XmlElement>().Select(e => new Site(e)).ToList();
        }

        /// <summary>
        /// The site with this name, or null when there is none.
        /// </summary>
        public Site this[string name]
        {
            get { return sites.FirstOrDefault(s => s.Name == name); }
        }

        public IEnumerator<Site> GetEnumerator()
        {
            return sites.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Site
    {
        private readonly XmlElement element;

        internal Site(XmlElement element)
        {
            this.element = element;
            Applications = new ApplicationCollection(element.SelectNodes("application"));
            Bindings = new BindingCollection(element.SelectNodes("bindings/binding"));
        }

        /// <summary>
        /// Read-only here, whereas the IIS library's Site.Name also has a setter.
        /// </summary>
        public string Name
        {
            get { return element.GetAttribute("name"); }
        }

        public ApplicationCollection Applications { get; private set; }

        public BindingCollection Bindings { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        private readonly List<Application> applications;

        internal ApplicationCollection(XmlNodeList nodes)
        {
            applications = nodes.Cast<XmlElement>().Select(e => new Application(e)).ToList();
        }

        /// <summary>
        /// The application with this path, such as "/", or null when there is none.
        /// </summary>
        public Application this[string path]
        {
            get { return applications.FirstOrDefault(a => a.Path == path); }
        }

        public IEnumerator<Application> GetEnumerator()
        {
            return applications.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Application
    {
        private readonly XmlElement element;

        internal Application(XmlElement element)
        {
            this.element = element;
            VirtualDirectories = element.SelectNodes("virtualDirectory").Cast<XmlElement>().Select(e => new VirtualDirectory(e)).ToList();
        }

        public string Path
        {
            get { return element.GetAttribute("path"); }
        }

        public string ApplicationPoolName
        {
            get { return element.GetAttribute("applicationPool"); }
            set { element.SetAttribute("applicationPool", value); }
        }

        /// <summary>
        /// A plain list in this stub rather than the IIS library's VirtualDirectoryCollection, so
        /// there is no Add, Remove or indexer by path.
        /// </summary>
        public IEnumerable<VirtualDirectory> VirtualDirectories { get; private set; }
    }

    public sealed class VirtualDirectory
    {
        private readonly XmlElement element;

        internal VirtualDirectory(XmlElement element)
        {
            this.element = element;
        }

        public string Path
        {
            get { return element.GetAttribute("path"); }
        }

        /// <summary>
        /// Read-only in this stub, whereas in the IIS library a virtual directory's Path and
        /// PhysicalPath can also be set.
        /// </summary>
        public string PhysicalPath
        {
            get { return element.GetAttribute("physicalPath"); }
        }
    }
}
