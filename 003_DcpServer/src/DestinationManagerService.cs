/*
 * Loads send-destination types from XML definition files beside the executing assembly. It then
 * uses those definitions to move destination settings between string dictionaries and plug-in
 * action objects. Each definition lists properties, and each value is copied into or out of an
 * action through a custom converter when one is found, otherwise by reflection on a public
 * property of the same name. Actions come from an action factory in a module named by an .adi file
 * whose TypeId matches. Each scanner's saved actions live as XML files plus an actionTable.ini
 * index, managed by a cached per-scanner store. Save and delete refuse to run while the scanner is
 * locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using Mivolix.Action;

namespace DcpServer
{
    /// <summary>
    /// Definitions are loaded once in the constructor and only read afterwards; per-scanner stores
    /// are created when first needed and cached by scanner id.
    /// </summary>
    internal class DestinationManagerService
    {
        /// <summary>
        /// Full type name looked up in each action module; CreateInstance gives null when the
        /// module has no such class, and CreateAction then moves on to the next .adi file.
        /// </summary>
        private const string ActionFactoryClassName = "Mivolix.Action.ActionFactory";

        /// <summary>
        /// Starts empty so GetTypes and GetDestinationDefinition never see null;
        /// InitializeDestinations replaces the whole array rather than filling it in place.
        /// </summary>
        DestinationDefinition[] destinationTypes = new DestinationDefinition[] { };

        /// <summary>
        /// Keyed by scanner id; every read and insert goes through GetDestinationDataStore, which
        /// holds the lock on this dictionary.
        /// </summary>
        private Dictionary<Guid, DestinationDataStore> dataStoreCache = new Dictionary<Guid, DestinationDataStore>();

        public DestinationManagerService()
        {
            lock (destinationTypes)
            {
                InitializeDestinations();
            }
        }

        /// <summary>
        /// Reads the first TypeDefinition element's Name and TypeId attributes into a new
        /// definition and adds friendly names from a FriendlyName element below it. Returns null
        /// when the document has no TypeDefinition, which makes InitializeDestinations skip the
        /// file; any further TypeDefinition elements are ignored.
        /// </summary>
        static DestinationDefinition CreateTypeDefinition(XmlDocument doc)
        {
            XmlNodeList nodes = doc.GetElementsByTagName("TypeDefinition");

            DestinationDefinition newDestination = null;

            if (nodes.Count > 0)
            {
                XmlElement elem = (XmlElement)nodes[0];

                newDestination = new DestinationDefinition(elem.GetAttribute("Name"), elem.GetAttribute("TypeId"));

                // The search covers all descendants in document order, so a FriendlyName nested in
                // a Property that comes before the type's own FriendlyName would be the one used.
                nodes = elem.GetElementsByTagName("FriendlyName");
                SetFriendlyName(newDestination, nodes);
            }

            return newDestination;
        }

        /// <summary>
        /// Make definitions by XML files in the Definitions folder.
        /// </summary>

        void InitializeDestinations()
        {
            // Definitions collect here and are published in a single assignment at the end, so
            // GetTypes ends up with exactly the files that loaded.
            List<DestinationDefinition> destinations = new List<DestinationDefinition>();

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            var folder = currentAssembly.Location;

            // An outer failure, such as a missing Definitions folder, is swallowed and leaves an
            // empty type list instead of stopping construction.
            try
            {

                folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(folder), "Definitions");

                string[] files = Directory.GetFiles(folder, "*.xml");

                foreach (string file in files)
                {
                    // Each file is handled on its own: an unreadable or malformed file is skipped
                    // and the remaining files still load.
                    try
                    {
                        XmlDocument document = new XmlDocument();
                        // With no resolver, external DTDs and entities referenced by a definition
                        // file are not fetched during Load.
                        document.XmlResolver = null;
                        document.Load(file);

                        DestinationDefinition destination = CreateTypeDefinition(document);

                        if (destination != null)
                        {
                            // Properties are attached only once the TypeDefinition header has
                            // parsed, so a file without one contributes nothing.
                            BuildProperty(document, destination);

                            destinations.Add(destination);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            destinationTypes = destinations.ToArray();
        }

        /// <summary>
        /// Every Property element anywhere in the document becomes one property of the definition,
        /// in document order, with its friendly names and constraints taken from the first
        /// FriendlyName and Constraints elements beneath it.
        /// </summary>
        private static void BuildProperty(XmlDocument doc, DestinationDefinition def)
        {
            XmlNodeList propertyNodes = doc.GetElementsByTagName("Property");

            DestinationProperty prop;

            foreach (XmlElement node in propertyNodes)
            {
                prop = CreateProperty(node, doc);

                SetFriendlyName(node, prop);
                SetConstraints(node, prop);

                def.AddProperty(prop);
            }
        }

        /// <summary>
        /// Each attribute of the first matching element becomes a name/value pair, e.g. an
        /// attribute written as key="text" sets friendly name key to text; no match leaves the
        /// definition unchanged.
        /// </summary>
        static void SetFriendlyName(DestinationDefinition def, XmlNodeList nodes)
        {
            if (nodes.Count > 0)
            {
                XmlElement el = (XmlElement)nodes[0];

                foreach (XmlAttribute att in el.Attributes)
                {
                    def.SetFriendlyName(att.Name, att.Value);
                }
            }
        }

        /// <summary>
        /// Same attribute-to-name copy as the definition overload, but the search is limited to
        /// descendants of one Property element.
        /// </summary>
        static void SetFriendlyName(XmlElement propertyNode, DestinationProperty prop)
        {
            XmlNodeList propNodes = propertyNode.GetElementsByTagName("FriendlyName");

            if (propNodes.Count > 0)
            {
                XmlElement el = (XmlElement)propNodes[0];

                foreach (XmlAttribute att in el.Attributes)
                {
                    prop.SetFriendlyName(att.Name, att.Value);
                }
            }
        }

        /// <summary>
        /// Constraint attributes are handed over as raw name/value strings; how they are
        /// interpreted is up to DestinationProperty.SetConstraints.
        /// </summary>
        static void SetConstraints(XmlElement propertyNode, DestinationProperty prop)
        {
            XmlNodeList constNode = propertyNode.GetElementsByTagName("Constraints");

            if (constNode.Count > 0)
            {
                XmlElement el = (XmlElement)constNode[0];

                foreach (XmlAttribute att in el.Attributes)
                {
                    prop.SetConstraints(att.Name, att.Value);
                }
            }
        }

        /// <summary>
        /// Builds a property from the name, type, typeConverter and propertyConverterName
        /// attributes of a Property element. When a builder module is named, each of the builder's
        /// enumeration values gets its own set of subordinate properties. ApplySettings and
        /// CreateKeyValueDictionary later use the property's current value to choose which set
        /// applies.
        /// </summary>
        static DestinationProperty CreateProperty(XmlElement propertyNode, XmlDocument parentDocument)
        {
            DestinationProperty prop = new DestinationProperty(propertyNode.GetAttribute("name"), propertyNode.GetAttribute("type"), propertyNode.GetAttribute("typeConverter"), propertyNode.GetAttribute("propertyConverterName"));

            string newTypeInitializer = propertyNode.GetAttribute("typeInitializer");
            string newTypeInitializerName = propertyNode.GetAttribute("propertyInitializerName");

            // Both attributes are required; GetAttribute returns an empty string for a missing
            // attribute, so if either is absent no builder is made and the property stays plain.
            if (!(string.IsNullOrEmpty(newTypeInitializer) || string.IsNullOrEmpty(newTypeInitializerName)))
            {
                prop.Builder = CreatePropertyBuilder(newTypeInitializer, newTypeInitializerName);

                // CreatePropertyBuilder returns null on any load failure, and the property then
                // has no subordinates and no enumeration values.
                if (prop.Builder != null)
                {
                    string[] enums = prop.Builder.GetEnumValues();

                    foreach (string name in enums)
                    {
                        string[] names = prop.Builder.GetSubordinatePropertyNames(name);
                        List<DestinationProperty> subordinateProperties = new List<DestinationProperty>();

                        foreach (string subName in names)
                        {
                            DestinationProperty subProperty = new DestinationProperty(subName, prop.Builder.GetSubordinatePropertyType(name, subName), string.Empty, string.Empty);
                            // Subordinates share the parent's builder so SetPropertyToAction and
                            // GetPropertyDataFromAction can ask it for a converter under the
                            // subordinate's own name.
                            subProperty.Builder = prop.Builder;
                            subProperty.SetEnumValues(prop.Builder.GetSubordinatePropertyEnumValues(name, subName));
                            // Friendly names for subordinates come from SubordinateProperty
                            // elements anywhere in the definition document, matched by their Name
                            // attribute.
                            SetFriendlyName(subProperty, parentDocument);
                            subordinateProperties.Add(subProperty);
                        }

                        prop.SetSubordinateProperty(name, subordinateProperties.ToArray());
                    }

                    // Only properties declared as Enumeration take the builder's values as their
                    // own choice list; other types still receive the subordinate sets above.
                    if (prop.PropertyType == "Enumeration")
                    {
                        prop.SetEnumValues(prop.Builder.GetEnumValues());
                    }

                }
            }

            return prop;
        }

        /// <summary>
        /// Scans every SubordinateProperty element in the whole document. For each one whose Name
        /// equals the property name, it copies the attributes of the first FriendlyName element
        /// beneath it. When several elements match, later ones are applied after earlier ones and
        /// overwrite any names they share.
        /// </summary>
        static void SetFriendlyName(DestinationProperty childProperty, XmlDocument parentDocument)
        {
            XmlNodeList sNodes = parentDocument.GetElementsByTagName("SubordinateProperty");

            foreach (XmlNode node in sNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    if (((XmlElement)node).GetAttribute("Name") == childProperty.PropertyName)
                    {
                        XmlNodeList fNodes = ((XmlElement)(node)).GetElementsByTagName("FriendlyName");

                        if (fNodes.Count > 0)
                        {
                            foreach (XmlAttribute att in fNodes[0].Attributes)
                            {
                                childProperty.SetFriendlyName(att.Name, att.Value);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        ///  Create property builder object
        /// </summary>
        /// <param name="typeInitializer">assembly file(dll)</param>
        /// <param name="typeInitializerName">class for creating the instance</param>
        /// <returns></returns>
        static Mivolix.DocumentCapture.Action.IPropertyBuilder CreatePropertyBuilder(string typeInitializer, string typeInitializerName)
        {
            // Any failure, such as a missing file, a bad image or an absent type, is swallowed and
            // gives null; a type that exists but does not implement the builder interface fails
            // the cast and also gives null.
            try
            {
                // typeInitializer is resolved against the folder of the executing assembly, so a
                // plain file name refers to a module sitting next to it.
                string assemblyPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), typeInitializer);

                Assembly assembly = Assembly.LoadFile(assemblyPath);

                Mivolix.DocumentCapture.Action.IPropertyBuilder builder = (Mivolix.DocumentCapture.Action.IPropertyBuilder)assembly.CreateInstance(typeInitializerName);

                return builder;
            }
            catch
            {
            }

            return null;
        }

        #region Destination Service methods

        /// <summary>
        /// Returns the loaded array itself, so every caller shares the same definitions.
        /// </summary>
        internal DestinationDefinition[] GetTypes()
        {
            return destinationTypes;
        }

        /// <summary>
        /// Create destination setting of the specified destination type.
        /// </summary>
        /// <returns>
        /// When there is no definition by the destinationTypeId, return null.
        /// </returns>
        internal Dictionary<string, string> CreateDestinationSetting(Guid scannerId, Guid destinationTypeId)
        {
            // An unknown type id returns null before any module is loaded; scannerId plays no part
            // in building the new setting.
            DestinationDefinition def = GetDestinationDefinition(destinationTypeId);

            if (def == null)
                return null;

            try
            {
                // The action is built from the type's template file, so the dictionary holds
                // template values plus a fresh Id that is not yet saved; if no module creates an
                // action, the next line throws and the catch turns it into a null result.
                IAction action = CreateNewAction(destinationTypeId, def);

                action.Id = Guid.NewGuid();

                var dict = CreateKeyValueDictionary(def, action);

                return dict;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Updates the stored action with this id when it can be loaded, otherwise builds one from
        /// the type's template, applies the settings and writes the result through the scanner's
        /// store. The file written is named after the Id found in settings, because ApplySettings
        /// copies settings["Id"] onto the action.
        /// </summary>
        public void SaveDestinationSetting(Guid scannerId, Guid destinationTypeId, Guid destinationId, Dictionary<string, string> settings)
        {
            // Checked before any store access so a scanner in use is never changed; the fault
            // carries the ScannerInUse code.
            if (ServiceUtility.IsScannerLocked(scannerId))
            {
                throw new FaultException<DcpsServiceError>(new DcpsServiceError(Properties.Resources.Error_ScannerInUse, (int)DcpsError.ScannerInUse));
            }

            IAction action = null;
            // The final save needs the store; if getting it throws, the error reaches the caller.
            DestinationDataStore store = GetDestinationDataStore(scannerId);

            //Try to find this action from store.
            try
            {
                action = store.CreateAction(destinationTypeId, destinationId);

                if (action != null)
                {
                    // The fault for a missing or malformed Id reaches the caller, and nothing is
                    // saved.
                    ApplySettings(action, settings);
                }
            }
            catch (FaultException)
            {
                throw;
            }
            catch
            {
            }

            //If this action is not stored or stored action is invalid, create new action and save.
            try
            {
                // Runs when the stored file is missing or cannot be loaded; a failure here leaves
                // action null, so nothing is saved, and the fault for a missing or malformed Id
                // reaches the caller.
                if (action == null)
                {
                    DestinationDefinition def = GetDestinationDefinition(destinationTypeId);

                    action = CreateNewAction(destinationTypeId, def);

                    ApplySettings(action, settings);
                }
            }
            catch (FaultException)
            {
                throw;
            }
            catch
            {
            }

            // ValidateName inside SaveAction can throw a name-clash FaultException, which is not
            // caught here and reaches the caller.
            if (action != null && store != null)
                store.SaveAction(action);
        }

        /// <summary>
        /// Template path is Definitions\templates\&lt;definition Name&gt;.xml beside the executing
        /// assembly, e.g. a definition named Mail uses Definitions\templates\Mail.xml; def must not
        /// be null or this throws.
        /// </summary>
        static IAction CreateNewAction(Guid destinationTypeId, DestinationDefinition def)
        {         
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string definitionFolder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentAssembly.Location), @"Definitions\templates");

            string settingFile = System.IO.Path.Combine(definitionFolder, def.Name + ".xml");
            IAction action = CreateAction(destinationTypeId, settingFile);
            return action;
        }

        /// <summary>
        /// Walks the definition's properties in order. For each property present in settings it
        /// sets the value, then uses that value to pick and set the matching subordinate
        /// properties. Properties absent from settings keep the action's current values. Finally
        /// the Id is taken from settings["Id"]; a missing or malformed Id becomes a plain
        /// FaultException.
        /// </summary>
        void ApplySettings(IAction action, Dictionary<string, string> settings)
        {
            // The definition is found from the action's own TypeId; if that type was not loaded,
            // def is null and the loop below throws.
            DestinationDefinition def = GetDestinationDefinition(action.TypeId);

            Type actionType = action.GetType();

            System.Diagnostics.Debug.WriteLine("ApplySettings....");

            // copy settings to action instance
            for (int i = 0; i < def.Properties.Count; i++)
            {
                DestinationProperty prop = def.Properties[i];

                if (settings.ContainsKey(prop.PropertyName))
                {
                    SetPropertyToAction(action, settings, actionType, prop);

                    // The setting's value picks the subordinate set, e.g. a value of B applies
                    // only the subordinates registered under B; the null check covers values with
                    // no set.
                    DestinationProperty[] subProperties = prop.GetSubordinateProperty(settings[prop.PropertyName]);

                    if (subProperties != null)
                    {
                        foreach (DestinationProperty subProp in subProperties)
                        {
                            SetPropertyToAction(action, settings, actionType, subProp);
                        }
                    }
                }
            }

            try
            {
                // modify id
                action.Id = new Guid(settings["Id"]);
            }
            catch
            {
                throw new FaultException();
            }
        }

        /// <summary>
        /// A converter from the property's builder is tried first, then one from the module named
        /// by typeConverter. With neither, ConvertValue parses the value and reflection sets a
        /// public property of the same name. Any exception is swallowed, so one bad value leaves
        /// that property unchanged without stopping the others.
        /// </summary>
        void SetPropertyToAction(IAction action, Dictionary<string, string> settings, Type actionType, DestinationProperty prop)
        {
            try
            {
                Mivolix.DocumentCapture.Action.ICustomPropertyConverter converter = null;


                if (prop.Builder != null)
                {
                    converter = prop.Builder.GetSubordinatePropertyConverter(prop.PropertyName);
                }

                // if custom converter is null, then try to use convert strin value to specifed converter.
                if (converter == null)
                {
                    if (!string.IsNullOrEmpty(prop.CustomTypeConverter))
                    {
                        converter = CreateConverter(prop);
                    }
                }

                if (converter != null)
                {
                    converter.SetPropertyValue(action, settings[prop.PropertyName]);
                }
                else
                {
                    // A missing public property, or a declared type that CanConvertible rejects,
                    // is skipped without error.
                    PropertyInfo propertyInfo = actionType.GetProperty(prop.PropertyName);

                    if (propertyInfo != null)
                    {
                        if (CanConvertible(prop))
                        {
                            // The definition's declared type decides the parsing and the action's
                            // real property type decides the final conversion, e.g. a definition
                            // type UInt32 with value 5 on an Int32 property parses to 5u and is
                            // stored as 5.
                            if (propertyInfo.PropertyType == typeof(Int32))
                            {
                                // Convert.ToInt32 throws OverflowException for a parsed value
                                // outside the Int32 range, and the outer catch absorbs it.
                                Int32 value = Convert.ToInt32(ConvertValue(prop.PropertyType, settings[prop.PropertyName].Trim())) ;
                                propertyInfo.SetValue(action, value, null);
                            }
                            else if (propertyInfo.PropertyType == typeof(UInt32))
                            {
                                propertyInfo.SetValue(action, Convert.ToUInt32(ConvertValue(prop.PropertyType, settings[prop.PropertyName])), null);
                            }
                            else
                            {
                                // Other property types receive the parsed object unchanged; a
                                // mismatch such as a bool going into a string property throws and
                                // is absorbed.
                                propertyInfo.SetValue(action, ConvertValue(prop.PropertyType, settings[prop.PropertyName]), null);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the module named by typeConverter from the executing assembly's folder and creates
        /// propertyConverterName. Unlike CreatePropertyBuilder, load failures propagate to the
        /// caller. A class that is not found gives null, so callers fall back to reflection.
        /// </summary>
        private static Mivolix.DocumentCapture.Action.ICustomPropertyConverter CreateConverter(DestinationProperty prop)
        {
            Mivolix.DocumentCapture.Action.ICustomPropertyConverter converter = null;

            string converterTypeInitializerFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), prop.CustomTypeConverter);
            Assembly converterAssembly = Assembly.LoadFile(converterTypeInitializerFile);

            converter = (Mivolix.DocumentCapture.Action.ICustomPropertyConverter)converterAssembly.CreateInstance(prop.CustomPropertyConverterName);
            return converter;
        }

        /// <summary>
        /// Maps the definition's type name to a parsed value. Names are case-sensitive and must
        /// match those in CanConvertible, e.g. type bool with value True gives true, while type
        /// Bool gives null. Parse failures throw.
        /// </summary>
        private object ConvertValue(string typeName, string value)
        {
            switch (typeName)
            {
                case "UInt32":
                    return UInt32.Parse(value);
                case "Int32":
                    return Int32.Parse(value);
                case "String":
                    return value;
                case "PasswordString":
                    return value;
                case "bool":
                    return bool.Parse(value);
                case "Uri":
                    return new Uri(value);
            }

            return null;
        }

        /// <summary>
        /// Must stay in step with ConvertValue, since only the types accepted here reach it from
        /// SetPropertyToAction.
        /// </summary>
        private bool CanConvertible(DestinationProperty prop)
        {
            if (prop.PropertyType == "UInt32")
                return true;
            else if (prop.PropertyType == "Int32")
                return true;
            else if (prop.PropertyType == "String")
                return true;
            else if (prop.PropertyType == "PasswordString")
                return true;
            else if (prop.PropertyType == "bool")
                return true;
            else if (prop.PropertyType == "Uri")
                return true;

            return false;
        }

        /// <summary>
        /// Linear search by TypeId; if two definition files share a TypeId the first one loaded
        /// wins, and an unknown id gives null.
        /// </summary>
        private DestinationDefinition GetDestinationDefinition(Guid destinationTypeId)
        {
            foreach (DestinationDefinition def in destinationTypes)
            {
                if (def.TypeId == destinationTypeId)
                    return def;
            }

            return null;
        }

        /// <summary>
        /// Convert from destination action object to key value dictionary
        /// </summary>
        private static Dictionary<string, string> CreateKeyValueDictionary(DestinationDefinition def, IAction action)
        {
            // The dictionary is created before the null check, yet a null action still returns
            // null rather than an empty map.
            Dictionary<string, string> dict = new Dictionary<string, string>();

            if (action == null)
                return null;

            Type actionType = action.GetType();

            // Mirrors ApplySettings: each property's value is read first and then used as the key
            // for its subordinate set. A failure on one property is written to debug output and
            // the rest continue. If the main value was never stored, the dictionary lookup throws
            // and that property's subordinates are skipped.
            foreach (DestinationProperty prop in def.Properties)
            {
                try
                {
                    GetPropertyDataFromAction(action, dict, actionType, prop);

                    DestinationProperty[] subProperties = prop.GetSubordinateProperty(dict[prop.PropertyName]);

                    if (subProperties != null)
                    {
                        foreach (DestinationProperty subProp in subProperties)
                        {
                            GetPropertyDataFromAction(action, dict, actionType, subProp);
                        }
                    }
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Debug.WriteLine(exp);
                }
            }

            // Id is always written last, replacing any property named Id, so ApplySettings can
            // later restore the same identity.
            dict["Id"] = action.Id.ToString();

            DebugDict(dict);

            return dict;
        }

        /// <summary>
        /// Compiled only in DEBUG builds; outside them the calls to it are removed as well.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugDict(Dictionary<string, string> dict)
        {
            foreach (string key in dict.Keys)
            {
                Debug.WriteLine(key + " : " + dict[key]);
            }
        }

        /// <summary>
        /// Uses the same converter order as SetPropertyToAction, reading instead of writing. Values
        /// are stored with ToString(), e.g. a bool true becomes True, which bool.Parse accepts on
        /// the way back. A null property value throws and leaves the key unset.
        /// </summary>
        private static void GetPropertyDataFromAction(IAction action, Dictionary<string, string> dict, Type actionType, DestinationProperty prop)
        {
            Mivolix.DocumentCapture.Action.ICustomPropertyConverter converter = null;

            if (prop.Builder != null)
            {
                converter = prop.Builder.GetSubordinatePropertyConverter(prop.PropertyName);
            }

            // if custom converter is null, then try to use convert strin value to specifed converter.
            if (converter == null)
            {
                if (!string.IsNullOrEmpty(prop.CustomTypeConverter))
                {
                    converter = CreateConverter(prop);
                }
            }

            if (converter != null)
            {
                dict[prop.PropertyName] = converter.GetPropertyValue(action).ToString();
            }
            else
            {
                // Properties the action does not expose publicly are left out of the dictionary.
                PropertyInfo propertyInfo = actionType.GetProperty(prop.PropertyName);

                if (propertyInfo != null)
                {
                    dict[prop.PropertyName] = propertyInfo.GetValue(action, null).ToString();
                }
            }
        }

        /// <summary>
        /// Scans the Definitions\*.adi INI files for one whose Launch/TypeId equals the requested
        /// type. It loads the module named in Launch_Win/ExtActionModule and asks that module's
        /// factory to create the action from settingFile. Files that fail to parse or load are
        /// skipped, and no match gives null. The same path serves both templates and saved
        /// per-scanner files.
        /// </summary>
        static IAction CreateAction(Guid destinationTypeId, string settingFile)
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();

            string folder = currentAssembly.Location;

            folder = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(folder), "Definitions");

            string[] files = Directory.GetFiles(folder, "*.adi");

            foreach (string file in files)
            {
                try
                {
                    var doc = new DocumentCapture.Core.IniDocument();

                    doc.Load(file);

                    // A TypeId that is not a valid Guid throws here and the file is skipped by the
                    // catch.
                    var typeId = new Guid(doc.GetValueAsString("Launch", "TypeId", string.Empty));

                    if (typeId == destinationTypeId)
                    {
                        string dllFileName = doc.GetValueAsString("Launch_Win", "ExtActionModule", string.Empty);

                        var moduleFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(currentAssembly.Location), dllFileName);

                        Assembly actionDll = Assembly.LoadFile(moduleFileName);

                        Mivolix.Action.IActionFactory factory = (Mivolix.Action.IActionFactory)actionDll.CreateInstance(ActionFactoryClassName);

                        // A module without the factory class gives null here, and scanning moves
                        // on to the next .adi file.
                        if (factory != null)
                        {
                            return factory.Create(destinationTypeId, settingFile);
                        }
                    }
                }
                catch
                {
                }
            }

            return null;
        }
        #endregion

        #region IDestinationManager 멤버

        /// <summary>
        /// Loads the saved action for destinationId and converts it to a dictionary. If the store,
        /// the file or the conversion fails, a fresh setting from the type's template with a new Id
        /// is returned instead. So a missing destination comes back as a new, unsaved setting.
        /// </summary>
        internal Dictionary<string, string> GetDestinationSetting(Guid scannerId, Guid destinationTypeId, Guid destinationId)
        {
            try
            {
                DestinationDefinition def = GetDestinationDefinition(destinationTypeId);

                var store = GetDestinationDataStore(scannerId);

                IAction action = store.CreateAction(destinationTypeId, destinationId);

                if (action != null)
                {
                    Dictionary<string, string> dict = CreateKeyValueDictionary(def, action);

                    return dict;
                }
            }
            catch
            {
            }

            var newdict = CreateDestinationSetting(scannerId, destinationTypeId);

            return newdict;
        }

        /// <summary>
        /// Returns the cached store for the scanner or builds and caches a new one; holding the
        /// cache lock across the check and the insert means two callers never build two stores for
        /// the same scanner.
        /// </summary>
        DestinationDataStore GetDestinationDataStore(Guid scannerId)
        {

            lock (dataStoreCache)
            {
                if (dataStoreCache.ContainsKey(scannerId))
                {
                    return dataStoreCache[scannerId];
                }

                // garbage collect
                if (dataStoreCache.Count > 200)
                {
                    ClearDisposedCache();
                }

                return CreateNewStore(scannerId);

            }
        }

        DestinationDataStore CreateNewStore(Guid scannerId)
        {
            // The type list is read through the DestinationManagerService held by
            // DocumentCaptureServiceManager.Instance, not from this object.
            DestinationDefinition[] definitions = DocumentCaptureServiceManager.Instance.DestinationManagerService.GetTypes();

            Guid[] typeIds = new Guid[definitions.Length];

            for (int i = 0; i < definitions.Length; i++)
            {
                typeIds[i] = definitions[i].TypeId;
            }

            // Only called while GetDestinationDataStore holds the cache lock, which guards this
            // insert.
            return (dataStoreCache[scannerId] = DestinationDataStore.CreateStore(scannerId, typeIds));
        }

        /// <summary>
        /// Checks each cached scanner id against a new ScannerManagerService and removes the first
        /// one whose lookup returns null or throws. The loop stops right after a removal, because a
        /// Dictionary's key collection cannot be enumerated further once the dictionary changes.
        /// </summary>
        private void ClearDisposedCache()
        {
            ScannerManagerService scannerManager = new ScannerManagerService();

            foreach (Guid key in dataStoreCache.Keys)
            {
                try
                {
                    ScannerInfo info = scannerManager.GetScannerById(key);

                    if (info == null)
                    {
                        dataStoreCache.Remove(key);
                        break;
                    }
                }
                catch
                {
                    dataStoreCache.Remove(key);
                    break;
                }
            }
        }

        /// <summary>
        /// Get destination object IDs that is in the task store.
        /// </summary>
        internal Guid[] GetDestinationIDs(Guid scannerId, Guid destinationTypeId)
        {
            // Answered from the store's in-memory table, which was filled from actionTable.ini
            // when the store was built and is updated by its saves and deletes.
            DestinationDataStore store = GetDestinationDataStore(scannerId);
            return store.GetDestinationIDs(destinationTypeId);
        }

        /// <summary>
        /// Same lock check as saving; the store does nothing when the destination's file is absent.
        /// </summary>
        internal void DeleteDestinationSetting(Guid scannerId, Guid destinationTypeId, Guid destinationId)
        {
            if (ServiceUtility.IsScannerLocked(scannerId))
            {
                throw new FaultException<DcpsServiceError>(new DcpsServiceError(Properties.Resources.Error_ScannerInUse, (int)DcpsError.ScannerInUse));
            }

            DestinationDataStore store = GetDestinationDataStore(scannerId);
            store.DeleteAction(destinationTypeId, destinationId);
        }
        #endregion

        /// <summary>
        /// Per-scanner store: each action is an &lt;id&gt;.xml file in the scanner's actions
        /// folder. actionTable.ini lists the ids of each type in a section named by the type id,
        /// with count and itemNNNN keys, and gives each action a section named by its id holding
        /// name and TypeId. The in-memory table mirrors the per-type lists and is locked during
        /// saves and deletes.
        /// </summary>
        class DestinationDataStore
        {
            Guid scannerId;

            // [destinationtype-id], [(id0), (id1)...] 
            Dictionary<Guid, List<Guid>> destinationTableEntries = new Dictionary<Guid, List<Guid>>();

            /// <summary>
            /// Protected so instances come only from CreateStore; the table is read from disk once,
            /// here.
            /// </summary>
            protected DestinationDataStore(Guid scannerId, Guid[] typeIDs)
            {
                this.scannerId = scannerId;

                InitializeDestinationData(typeIDs);
            }

            /// <summary>
            /// Opens a new IniDB on every call, so each read sees the file's current contents and
            /// each write must end with Save.
            /// </summary>
            IniDB GetDb()
            {
                string folder = GetActionsFolder(scannerId);

                return new IniDB(Path.Combine(folder, "actionTable.ini"));
            }

            /// <summary>
            /// Reads count and the keys item0000, item0001 and so on for each known type. Entries
            /// that are missing or not valid Guids are dropped, so a count of 3 with one bad item
            /// gives two ids. Types absent from the file get an empty list, so every known type has
            /// an entry.
            /// </summary>
            void InitializeDestinationData(Guid[] typeIDs)
            {
                IniDB doc = GetDb();

                foreach (Guid typeId in typeIDs)
                {
                    // key is typeid string and [count] is task-count of this typeid.
                    string typeSectionName = typeId.ToString();

                    int count = doc.GetValueAsInt(typeSectionName, "count", 0);

                    List<Guid> ids = new List<Guid>();

                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            Guid elem = new Guid(doc.GetValueAsString(typeSectionName, "item" + i.ToString("D4"), string.Empty));

                            ids.Add(elem);
                        }
                        catch
                        {
                        }
                    }

                    destinationTableEntries[typeId] = ids;
                }
            }

            /// <summary>
            /// Get Action specific directory of the scanner
            /// </summary>
            private static string GetActionsFolder(Guid scannerId)
            {
                // Created on demand, so callers can rely on the folder existing.
                string folder = Path.Combine(ScannerDataStoreManager.GetScannerFolder(scannerId), "actions");

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                return folder;
            }

            /// <summary>
            /// Loads the saved &lt;destinationId&gt;.xml through the shared module lookup in
            /// CreateAction; a missing type module gives null.
            /// </summary>
            public IAction CreateAction(Guid destinationTypeId, Guid destinationId)
            {
                string folder = GetActionsFolder(scannerId);
                string id = Path.Combine(folder, destinationId.ToString() + ".xml");

                return DestinationManagerService.CreateAction(destinationTypeId, id);
            }

            #region Destination Manager

            /// <summary>
            /// Get destination object IDs that is in the task store.
            /// </summary>
            internal Guid[] GetDestinationIDs(Guid destinationTypeId)
            {
                lock (destinationTableEntries)
                {
                    // Unknown type ids give an empty array rather than null.
                    if (destinationTableEntries.ContainsKey(destinationTypeId))
                    {
                        return destinationTableEntries[destinationTypeId].ToArray();
                    }

                    return new Guid[] { };
                }
            }
            #endregion

            #region Save

            /// <summary>
            /// The name check, file write and table update all run under one lock. A clashing name
            /// throws before anything is written, while failures in writing or in the table update
            /// are swallowed and the call returns normally.
            /// </summary>
            internal void SaveAction(IAction action)
            {
                lock (destinationTableEntries)
                {
                    ValidateName(action);

                    string taskFolder = GetActionsFolder(scannerId);

                    try
                    {
                        SaveActionFile(action, taskFolder);

                        // update table db
                        UpdateItemTable(action);
                    }
                    catch
                    {
                    }
                }
            }

            void SaveActionFile(IAction action, string targetDir)
            {
                string folder = targetDir;

                string file;

                file = Path.Combine(folder, action.Id.ToString() + ".xml");

                // The file name always follows action.Id, so saving an action again replaces its
                // earlier file.
                action.Save(file);
            }

            /// <summary>
            /// Append action info to the actions folder : [actions-folder]/actionTable.ini.
            /// </summary>
            void UpdateItemTable(IAction action)
            {
                // Re-entering the lock that SaveAction already holds is allowed, because Monitor
                // locks are reentrant on the same thread.
                lock (destinationTableEntries)
                {
                    // Throws KeyNotFoundException for a type id that was unknown when the store
                    // was built; SaveAction absorbs it after the XML file has already been
                    // written.
                    List<Guid> elements = destinationTableEntries[action.TypeId];

                    // Saving an existing id again keeps its position; only new ids are appended.
                    if (elements.IndexOf(action.Id) < 0)
                        elements.Add(action.Id);

                    IniDB doc = GetDb();

                    // key is typeid string and [count] is task-count of this typeid.
                    string typeSectionName = action.TypeId.ToString();
                    // The whole list is rewritten on each save, e.g. three ids give count=3 and
                    // the keys item0000 to item0002.
                    UpdateDefinitionMasterSection(elements, doc, typeSectionName);

                    doc.SetValueAsString(action.Id.ToString(), "name", action.Name);
                    doc.SetValueAsString(action.Id.ToString(), "TypeId", action.TypeId.ToString());

                    doc.Save();
                }
            }

            static void UpdateDefinitionMasterSection(List<Guid> destinations, IniDB actionDb, string typeSectionName)
            {
                // Keys beyond the new count are not removed here; readers stop at count.
                actionDb.SetValueAsString(typeSectionName, "count", destinations.Count.ToString());

                for (int i = 0; i < destinations.Count; i++)
                {
                    actionDb.SetValueAsString(typeSectionName, "item" + i.ToString("D4"), destinations[i].ToString());
                }
            }

            /// <summary>
            /// Removes the id from the in-memory list, deletes the action's own section from the
            /// ini, rewrites the type's list and saves the file.
            /// </summary>
            void UpdateDeleteItemTable(Guid destinationTypeId, Guid destinationId)
            {
                List<Guid> elements = destinationTableEntries[destinationTypeId];

                try
                {
                    elements.Remove(destinationId);
                }
                catch
                {
                }

                IniDB doc = GetDb();
                doc.DeleteSection(destinationId.ToString());

                string typeSectionName = destinationTypeId.ToString();
                UpdateDefinitionMasterSection(elements, doc, typeSectionName);
                doc.Save();
            }

            /// <summary>
            /// Action에 지정된 이름이 존재할 경우 예외 발생
            /// </summary>
            /// <param name="action"></param>
            /// <exception cref="System.ServiceModel.FaultException"></exception> 
            private void ValidateName(IAction action)
            {
                // Reads from disk rather than from the in-memory table, so it sees names written
                // by any earlier save. Another action of the same type with an identical name,
                // compared case-sensitively, is a clash. The action's own entry is excluded by id,
                // so an action may keep its name when saved again.
                IniDB doc = GetDb();

                int count = doc.GetValueAsInt(action.TypeId.ToString(), "count", 0);

                string sectionName;

                for (int i = 0; i < count; i++)
                {
                    sectionName = doc.GetValueAsString(action.TypeId.ToString(), "item" + i.ToString("D4"), string.Empty);

                    Guid eachId;

                    if (Guid.TryParse(sectionName, out eachId))
                    {
                        string n = doc.GetValueAsString(sectionName, "name", string.Empty);

                        if (eachId != action.Id && n == action.Name)
                        {
                            throw new System.ServiceModel.FaultException("Specified name is already exists. Please specify another name.", new FaultCode("SameNameItem"));
                        }
                    }
                }
            }
            #endregion

            #region Delete

            /// <summary>
            /// Acts only when the XML file exists: the table entry is removed if listed, then the
            /// file is deleted. A destinationId with no file leaves both the table and the disk
            /// unchanged.
            /// </summary>
            internal void DeleteAction(Guid destinationTypeId, Guid destinationId)
            {
                lock (destinationTableEntries)
                {
                    // set task folder
                    string taskFolder = GetActionsFolder(scannerId);

                    string fileName = Path.Combine(taskFolder, destinationId.ToString() + ".xml");

                    if (File.Exists(fileName))
                    {
                        // remove from task table.
                        if (destinationTableEntries[destinationTypeId].IndexOf(destinationId) >= 0)
                        {
                            UpdateDeleteItemTable(destinationTypeId, destinationId);
                        }                       

                        // delete from disk if file exists on disk.
                        File.Delete(fileName);
                    }
                   
                }
            }
            #endregion

            /// <summary>
            /// The only way to build a store; CreateNewStore calls it.
            /// </summary>
            internal static DestinationDataStore CreateStore(Guid scannerId, Guid[] destinationTypeIDs)
            {
                return new DestinationDataStore(scannerId, destinationTypeIDs);
            }

            // inner class
            class IniDB : DocumentCapture.Core.IniDocument
            {
                /// <summary>
                /// Kept so the parameterless Save writes back to the file it was loaded from.
                /// </summary>
                string targetFile;

                public IniDB(string file)
                {
                    // Load runs before targetFile is set, so a failing Load throws out of the
                    // constructor.
                    Load(file);

                    targetFile = file;
                }

                public void Save()
                {
                    Save(targetFile);
                }
            }
        }
    }
}
