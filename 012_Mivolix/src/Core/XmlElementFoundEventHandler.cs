/*
 * The callback that SerializationUtility.ParseTree calls when it finds a child element whose name
 * the caller listed; the callback reads the element and moves the reader past it.
 */
using System;

namespace Mivolix.Core
{
	/// <summary>
	/// The event handler when a XML element is found.
	/// </summary>
	internal delegate void XmlElementFoundEventHandler();
}
