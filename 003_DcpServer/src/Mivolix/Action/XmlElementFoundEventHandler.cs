using System;

namespace Mivolix.Action
{
    /// <summary>
    /// The event handler when a XML element is found.
    /// </summary>
    internal delegate void XmlElementFoundEventHandler();
}
