using System;
using System.IO;
using System.Reflection;
using DocumentCapture.Core;
using Mivolix.Action;

namespace Destinations.Tests
{
    /// <summary>
    /// Loads a destination plug-in from bin/ as the server does: the .adi in Definitions names the
    /// type id and the module, whose Mivolix.Action.ActionFactory creates the action from a file.
    /// </summary>
    internal class Plugin
    {
        public static readonly string BinDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Plugin).Assembly.CodeBase).LocalPath), "../../../../../bin"));

        public readonly Guid TypeId;
        public readonly IActionFactory Factory;
        public readonly Assembly Module;

        public Plugin(string adiName)
        {
            IniDocument adi = new IniDocument();
            adi.Load(Path.Combine(BinDir, "Definitions", adiName));
            TypeId = new Guid(adi.GetValueAsString("Launch", "TypeId", string.Empty));
            Module = Assembly.LoadFile(Path.Combine(BinDir, adi.GetValueAsString("Launch_Win", "ExtActionModule", string.Empty)));
            Factory = (IActionFactory)Module.CreateInstance("Mivolix.Action.ActionFactory");
        }

        /// <summary>
        /// A new action from the type's template, as the server makes one.
        /// </summary>
        public IAction FromTemplate(string name)
        {
            return Factory.Create(TypeId, Path.Combine(BinDir, "Definitions", "templates", name + ".xml"));
        }

        public static object Get(object target, string name)
        {
            return target.GetType().GetProperty(name).GetValue(target, null);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetProperty(name).SetValue(target, value, null);
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// A saved file as the runner hands it over, with its subfolder under "RelativeDir".
    /// </summary>
    internal class SavedFile : IFileInfo
    {
        private readonly string relativeDir;

        public SavedFile(string fileName, string relativeDir)
        {
            FileName = fileName;
            this.relativeDir = relativeDir;
        }

        public string FileName { get; private set; }

        public object GetProperty(string name)
        {
            return name == "RelativeDir" ? relativeDir : null;
        }
    }
}
