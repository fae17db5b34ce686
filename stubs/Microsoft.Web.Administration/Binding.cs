/*
 * Stand-in for the IIS administration library (Microsoft.Web.Administration): a site's bindings.
 * BindingInformation is IIS's "address:port:host" text, where "*" stands for every address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;

namespace Microsoft.Web.Administration
{
    public sealed class BindingCollection : IEnumerable<Binding>
    {
        private readonly List<Binding> bindings;

        internal BindingCollection(XmlNodeList nodes)
        {
            bindings = nodes.Cast<XmlElement>().Select(e => new Binding(e)).ToList();
        }

        public IEnumerator<Binding> GetEnumerator()
        {
            return bindings.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class Binding
    {
        private readonly XmlElement element;

        internal Binding(XmlElement element)
        {
            this.element = element;
        }

        /// <summary>
        /// Read-only in this stub, whereas the IIS library's Binding lets both Protocol and
        /// BindingInformation be set as well.
        /// </summary>
        public string Protocol
        {
            get { return element.GetAttribute("protocol"); }
        }

        public string BindingInformation
        {
            get { return element.GetAttribute("bindingInformation"); }
        }

        /// <summary>
        /// True for http and https bindings, whose information is address:port:host.
        /// </summary>
        public bool IsIPPortHostBinding
        {
            get { return Protocol == "http" || Protocol == "https"; }
        }

        public IPEndPoint EndPoint
        {
            get
            {
                string[] parts = BindingInformation.Split(':');
                IPAddress address = parts[0] == "*" ? IPAddress.Any : IPAddress.Parse(parts[0]);
                return new IPEndPoint(address, Int32.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
