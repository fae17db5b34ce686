/*
 * The mail destination found through bin/Definitions as the server and the runner find it: the
 * .adi with the mail type id names the module whose Mivolix.Action.ActionFactory makes the action,
 * and the type's definition names the converter (loaded from bin/ by path) that sets its recipients.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using DocumentCapture.Core;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;

namespace Mail.Tests
{
    internal class MailDestination
    {
        private static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(MailDestination).Assembly.CodeBase).LocalPath), "../../../../../bin"));
        private static readonly string Definitions = Path.Combine(BinDir, "Definitions");

        public readonly Guid TypeId = new Guid("{317607E5-ACE0-4ae9-BEEB-9E92354FE17E}");
        public readonly IActionFactory Factory;
        private readonly XmlElement definition;
        private readonly ICustomPropertyConverter recipients;

        public MailDestination()
        {
            IniDocument adi = Directory.GetFiles(Definitions, "*.adi").Select(f => { IniDocument d = new IniDocument(); d.Load(f); return d; })
                .Single(d => new Guid(d.GetValueAsString("Launch", "TypeId", Guid.Empty.ToString())) == TypeId);
            // By name: this process holds the mail assembly already, through the server library,
            // and a second copy loaded by path would be another assembly to the converter.
            Factory = (IActionFactory)Assembly.Load(Path.GetFileNameWithoutExtension(adi.GetValueAsString("Launch_Win", "ExtActionModule", string.Empty)))
                .CreateInstance("Mivolix.Action.ActionFactory");

            definition = Directory.GetFiles(Definitions, "*.xml").Select(f => { XmlDocument d = new XmlDocument(); d.Load(f); return d.DocumentElement; })
                .Single(d => d.Name == "TypeDefinition" && new Guid(d.GetAttribute("TypeId")) == TypeId);
            XmlElement property = (XmlElement)definition.SelectSingleNode("Property[@propertyConverterName]");
            recipients = (ICustomPropertyConverter)Assembly.LoadFile(Path.Combine(BinDir, property.GetAttribute("typeConverter")))
                .CreateInstance(property.GetAttribute("propertyConverterName"));
        }

        /// <summary>
        /// A destination made from the type's template, with its recipients set through the
        /// converter, saved to the file as the server saves destination settings.
        /// </summary>
        public void Create(string to, string file)
        {
            IAction action = Factory.Create(TypeId, Path.Combine(Definitions, "templates", definition.GetAttribute("Name") + ".xml"));
            recipients.SetPropertyValue(action, to);
            action.GetType().GetProperty("Subject").SetValue(action, "Scanned files", null);
            action.Save(file);
        }
    }

    /// <summary>
    /// A saved file as the runner hands it over.
    /// </summary>
    internal class SavedFile : IFileInfo
    {
        public SavedFile(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public object GetProperty(string name)
        {
            return null;
        }
    }
}
