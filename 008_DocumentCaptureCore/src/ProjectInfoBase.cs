/*
 * Base for a saved job, holding its name, description, numeric id, a unique Uid, a type mask and
 * its action. Save first records the target file, creates a folder beside it named by the Uid,
 * writes the properties into an IniDocument for that file, and writes the name and description to
 * "String.def" inside that folder. Subclasses add keys by overriding SaveProperties, and
 * LoadCaptionString reads the name and description back through ProjectUtility.LoadString.
 */
using System;
using System.IO;

namespace DocumentCapture.Core
{
    public abstract class ProjectInfoBase
    {
        protected const int NoActionId = -1;
        protected const string EventLaunchKey = "Event_Launch_Win";
        protected const string LaunchKey = "Launch";
        protected const int NullId = 0;

        public string Name { get; set; }
        public string Description { get; set; }
        public int Id { get; set; }
        public Guid Uid { get; protected set; }
        public int ProjectTypeMask { get; protected set; }

        public ActionProject Action { get; set; }

        public string ProjectFile { get; protected set; }

        public ProjectInfoBase()
        {
            // Each new instance gets its own Uid, which also names its folder of support data.
            Uid = Guid.NewGuid();
            Id = NullId;
            Action = new ActionProject();
            Name = "Job";
        }

        public ProjectInfoBase(ProjectInfoBase info)
        {
            // The copy gets a fresh Uid, so it saves to a different support folder; ProjectFile is
            // not copied and stays unset until Save.
            Uid = Guid.NewGuid();
            Id = info.Id;
            Action = info.Action;
            Name = info.Name;
            Description = info.Description;
            ProjectTypeMask = info.ProjectTypeMask;
        }

        protected string CaptionFileName { get { return Path.Combine(SupportDataDirectory, "String.def"); } }
        protected string SupportDataDirectory
        {
            get
            {
                // The folder is derived from ProjectFile, so it is only available once Save or a
                // subclass has set that file.
                if (string.IsNullOrEmpty(ProjectFile))
                {
                    throw new InvalidOperationException();
                }
                // The support folder sits in the same directory as the job file and is named by
                // the Uid in its default hyphenated form.
                return Path.Combine(Path.GetDirectoryName(ProjectFile), Uid.ToString());
            }
        }

        public void Save(string fileName)
        {
            IniDocument document = new IniDocument();
            // ProjectFile must be set before SupportDataDirectory is read, because that property
            // throws while ProjectFile is empty.
            ProjectFile = fileName;
            Directory.CreateDirectory(SupportDataDirectory);

            SaveProperties(document);
            SaveCaptionString();

            document.Save(fileName);
        }

        private void SaveCaptionString()
        {
            // SupportDataDirectory either returns a path or throws, and creating a folder that
            // already exists does nothing, so this step only makes sure the folder is there.
            if (!string.IsNullOrEmpty(SupportDataDirectory))
            {
                Directory.CreateDirectory(SupportDataDirectory);
            }
            string fileName = CaptionFileName;
            IniDocument document = new IniDocument();
            document.SetValueAsString("String", "Caption", Name);
            document.SetValueAsString("String", "Description", Description);
            document.Save(fileName);
        }

        protected virtual void SaveProperties(IniDocument document)
        {
            document.SetValueAsInt(LaunchKey, "ProjectID", Id);
            document.SetValueAsString(LaunchKey, "ProjectUid", Uid.ToString());
            // When Action is set, this ActionID is overwritten below with NoActionId (-1), and the
            // action is identified by its Uid and TypeId under the event section instead.
            document.SetValueAsInt(LaunchKey, "ActionID", Action != null ? Action.Id : NoActionId);
            // The type mask is stored as text built by ProjectUtility.CreateHexString.
            document.SetValueAsString(LaunchKey, "ProjectType", ProjectUtility.CreateHexString(ProjectTypeMask));
            document.SetValueAsString(LaunchKey, "ProjectVersion", "3.0");
            document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);

            if (Action != null)
            {
                document.SetValueAsString(EventLaunchKey, "ExtActionUid", Action.Uid.ToString());
                document.SetValueAsString(EventLaunchKey, "ExtActionTypeId", Action.TypeId.ToString());
                document.SetValueAsInt(LaunchKey, "ActionID", NoActionId);
            }
        }

        protected void LoadCaptionString(string fileName)
        {
            // The strings are read from the folder named by this instance's Uid when that folder
            // exists beside the file, and otherwise from a name taken from the file name without
            // its extension, so Uid should already be loaded before this call.
            string dir = Path.GetDirectoryName(fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);

            if (Directory.Exists(dir + Path.DirectorySeparatorChar + Uid.ToString()))
            {
                name = Uid.ToString();
            }

            Name = ProjectUtility.LoadString(dir, name, "Caption");
            Description = ProjectUtility.LoadString(dir, name, "Description");
        }
    }
}
