/*
 * Base for a saved job that carries a name, description, numeric id, Guid, type mask and an
 * ActionProject. Save writes launch settings to an INI file at the chosen path, then writes the
 * caption and description to String.def in a folder beside it named after the Guid.
 * LoadCaptionString reads them back and prefers that folder when it exists. SupportDataDirectory
 * and CaptionFileName throw until ProjectFile is set, and Save sets it. Subclasses override
 * SaveProperties to add their own keys.
 */
namespace DocumentCapture
{
    using System;

    using ActionIF;
    using System.IO;

    /// <summary>
    /// Base class of project
    /// </summary>
    public abstract class ProjectInfoBase
    {
        /// <summary>
        /// Action id of none
        /// </summary>
        protected const int NoActionId = -1;
        /// <summary>
        /// INI section names used by SaveProperties.
        /// </summary>
        protected const string EventLaunchKey = "Event_Launch_Win";
        protected const string LaunchKey = "Launch";
        /// <summary>
        /// Id given to a newly created job.
        /// </summary>
        protected const int NullId = 0;


        private string name;
        public string Name {
            get { return this.name; }
            set { this.name = value; }
        }

        private string description;
        public string Description {
            get { return this.description; }
            set { this.description = value; }
        }

        private int id;
        public int Id {
            get { return this.id; }
            set { this.id = value; }
        }

        /// <summary>
        /// Names the support folder, so a different Uid reads and writes captions in a different
        /// place.
        /// </summary>
        private Guid uid;

        public Guid Uid {
            get { return this.uid; }
            protected set { this.uid = value; }
        }

        private int projectTypeMask;

        public int ProjectTypeMask {
            get { return this.projectTypeMask; }
            protected set { this.projectTypeMask = value; }
        }

        private ActionProject action;
        public ActionProject Action {
            get { return this.action; }
            set { this.action = value; }
        }

        private string project_file;
        public string ProjectFile {
            get { return this.project_file; }
            protected set { this.project_file = value; }
        }

        /// <summary>
        /// For example, ProjectFile jobs\a.ini gives jobs\{Uid}\String.def.
        /// </summary>
        protected string CaptionFileName {
            get {
                return Path.Combine(this.SupportDataDirectory, "String.def");
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when ProjectFile is null or empty. Otherwise it joins
        /// the project file's directory and the Uid.
        /// </summary>
        protected string SupportDataDirectory {
            get {
                if (string.IsNullOrEmpty(this.ProjectFile)) {
                    throw new InvalidOperationException();
                }
                string directory =
                    Path.Combine(Path.GetDirectoryName(this.ProjectFile),
                    this.Uid.ToString());

                return directory;
            }
        }

        public ProjectInfoBase() {
            this.Uid = Guid.NewGuid();
            this.Id = NullId;
            this.Action = new ActionProject();
            this.Name = "Job";
        }

        /// <summary>
        /// The copy gets a fresh Uid and no ProjectFile, so it saves to its own support folder and
        /// needs Save before any support path is read.
        /// </summary>
        public ProjectInfoBase(ProjectInfoBase info) {
            this.Uid = Guid.NewGuid();
            this.Id = info.Id;
            this.Action = info.Action;
            this.Name = info.Name;
            this.Description = info.Description;
            this.ProjectTypeMask = info.ProjectTypeMask;
        }

        public void Save(string fileName) {
            IniDocument document = new IniDocument();
            // ProjectFile must be set first because SupportDataDirectory is derived from it. The
            // main INI file is written last, after the properties and the caption file.
            this.ProjectFile = fileName;
            Directory.CreateDirectory(this.SupportDataDirectory);
            this.SaveProperties(document);
            this.SaveCaptionString();
            document.Save(fileName);
        }

        private void SaveCaptionString() {
            if (!string.IsNullOrEmpty(this.SupportDataDirectory)) {
                Directory.CreateDirectory(this.SupportDataDirectory);
            }
            string fileName = this.CaptionFileName;
            IniDocument document = new IniDocument();
            // Caption and description go under the String section of the support folder's
            // String.def, not into the main INI file.
            document.SetValueAsString("String", "Caption", this.Name);
            document.SetValueAsString("String", "Description", this.Description);
            document.Save(fileName);
        }

        protected virtual void SaveProperties(IniDocument document) {
            document.SetValueAsInt(LaunchKey, "ProjectID", Id);
            document.SetValueAsString(LaunchKey, "ProjectUid", Uid.ToString());
            document.SetValueAsInt(LaunchKey, "ActionID", Action != null ? Action.Id : NoActionId);
            // The type mask is stored as the text returned by ProjectUtility.CreateHexString.
            document.SetValueAsString(LaunchKey, "ProjectType", ProjectUtility.CreateHexString(ProjectTypeMask));

            document.SetValueAsString(LaunchKey, "ProjectVersion",
                "3.0");
            document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);

            // When an action is present, it is identified by Uid and TypeId under
            // Event_Launch_Win. The ActionID written earlier under Launch is then replaced with
            // NoActionId.
            if (Action != null) {
                document.SetValueAsString(EventLaunchKey, "ExtActionUid", Action.Uid.ToString());
                document.SetValueAsString(EventLaunchKey, "ExtActionTypeId", Action.TypeId.ToString());
                document.SetValueAsInt(LaunchKey, "ActionID", NoActionId);
            }

        }

        /// <summary>
        /// The key defaults to the project file name without extension, looked up in the same
        /// directory. If a folder named after the Uid sits beside the file, the Uid becomes the
        /// key, so Uid must already hold the saved value before this is called.
        /// </summary>
        protected void LoadCaptionString(string fileName) {
            string dir = Path.GetDirectoryName(fileName);
            string key = Path.GetFileNameWithoutExtension(fileName);

            string searched_dir = dir + Path.DirectorySeparatorChar + this.Uid.ToString();
            if (Directory.Exists(searched_dir)) {
                key = this.Uid.ToString();
            }

            this.Name = ProjectUtility.LoadString(dir, key, "Caption");
            this.Description = ProjectUtility.LoadString(dir, key, "Description");
        }

    }
}
