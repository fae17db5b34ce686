/*
 * Recreates mail steps from saved XML files for a single fixed type id. IsSupportedType and
 * GetSupportedTypeId both report that id, and Create deserializes a MailActionImpl only when asked
 * for it.
 */
using System;
using System.Net.Mail;
using Mivolix.Mail;
using System.IO;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Mivolix.Action
{
    public class ActionFactory : IActionFactory
    {
        readonly Guid mailActionGuid = new Guid("{317607E5-ACE0-4ae9-BEEB-9E92354FE17E}");

        #region IActionFactory Members

        public virtual bool IsSupportedType(Guid typeId)
        {
            return typeId == this.mailActionGuid;
        }

        public virtual IAction Create(Guid typeId, string fileName)
        {
            // Unsupported ids give null rather than an exception, so callers must check the
            // result.
            if (!IsSupportedType(typeId)) return null;

            XmlSerializer reader = new XmlSerializer(typeof(MailActionImpl));
            // The using block closes the file even when deserialization throws.
            using (StreamReader sr = new StreamReader(fileName))
            {
                return (MailActionImpl)reader.Deserialize(sr);
            }
        }

        public Guid[] GetSupportedTypeId()
        {
            // A new array on each call, so callers can change it without affecting the factory.
            return new Guid[] { this.mailActionGuid };
        }

        #endregion
    }
}
