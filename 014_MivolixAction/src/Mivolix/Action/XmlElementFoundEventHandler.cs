/*
 * Declares a parameterless, void-returning callback type visible only inside this assembly.
 */
using System;

namespace Mivolix.Action
{
	internal delegate void XmlElementFoundEventHandler();
}
