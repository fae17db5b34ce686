/*
 * Recognises one capability GUID and rebuilds a SharePointActionImpl from a settings file saved as
 * XML. Create first checks the type id through IsSupportedType and returns null for any other id.
 * It then deserializes the file, which runs the action's own ReadXml.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using Mivolix.Action.SharePoint;

namespace Mivolix.Action
{
	/// <summary>
	/// Create Action impliments.
	/// </summary>
	public class ActionFactory : IActionFactory
	{
		/// <summary>
		/// Unique GUID.
		/// </summary>
		private readonly Guid CONST_CAPABILITYID = new Guid(ActionConstant.CONST_GUID_STRING);
		/// <summary>
		/// Indicates whether this instance is a supported type of the specified type identifier.
		/// </summary>
		/// <param name="typeId">The type identifier.</param>
		/// <returns>
		/// <c>true</c> if this instance is supported type the specified type identifier; otherwise, <c>false</c>.
		/// </returns>
		public virtual bool IsSupportedType(Guid typeId)
		{
			return (typeId == CONST_CAPABILITYID);
		}

		/// <summary>
		/// Creates the Action instance from the specified file name.
		/// </summary>
		/// <param name="typeId">The type identifier.</param>
		/// <param name="fileName">Name of the file.</param>
		/// <returns>
		/// Created IAction instance, return IActionFactory implemented class.
		/// </returns>
		public virtual IAction Create(Guid typeId, string fileName)
		{
			if (!this.IsSupportedType(typeId))
			{
				return null;
			}

			// XmlSerializer goes through SharePointActionImpl's IXmlSerializable ReadXml, so the
			// file is expected in the form written by SharePointActionImpl.Save. A missing file
			// makes the StreamReader throw rather than returning null.
			XmlSerializer serializer = new XmlSerializer(typeof(SharePointActionImpl));
			using (StreamReader reader = new StreamReader(fileName))
			{
				return (SharePointActionImpl)serializer.Deserialize(reader);
			}
		}

		/// <summary>
		/// Gets the supported type identifier.
		/// </summary>
		/// <returns>
		/// A list of type identifier supported.
		/// </returns>
		public Guid[] GetSupportedTypeId()
		{
			return new Guid[] { CONST_CAPABILITYID };
		}
	}
}
