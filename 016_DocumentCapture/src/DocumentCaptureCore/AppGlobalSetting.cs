/*
 * Keeps per-user application settings in one shared AppGlobalSettings object and persists it as
 * XML in the user's application data folder. Instance creates a default object on first read,
 * LoadFromXmlFile replaces it with the deserialized file, and SaveToXmlFile writes the current
 * Instance back. XmlSerializer does the work, so the public read/write properties are what gets
 * stored, and ActionOptions uses SerializableDictionary to map names to ActionOption entries. IO,
 * serialization and security exceptions during loading are ignored, which leaves the current
 * settings unchanged.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Action Option.
    /// </summary>
    public class ActionOption
    {
        /// <summary>
        /// Visible Indication.
        /// </summary>
        private bool visible;
        /// <summary>
        /// Order Hint.
        /// </summary>
        private int orderHint;
        /// <summary>
        /// Gets or sets visible Indication.
        /// </summary>
        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                visible = value;
            }
        }
        /// <summary>
        /// Gets or Sets Order Hint.
        /// </summary>
        public int OrderHint
        {
            get
            {
                return orderHint;
            }
            set
            {
                orderHint = value;
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public ActionOption()
        {
            // New options are visible by default, and OrderHint keeps its default of 0.
            Visible = true;
        }
    }
    /// <summary>
    /// Global Setting for App.
    /// </summary>
    [Serializable]
    public class AppGlobalSettings
    {
        /// <summary>
        /// Log Output Indication.
        /// </summary>
        private bool shouldOutputLog;
        /// <summary>
        /// Application Use Mode.
        /// </summary>
        private int appMode;
        /// <summary>
        /// Log File Name.
        /// </summary>
        private string logFileName;
        /// <summary>
        /// Indicate the location mode of log file.
        /// </summary>
        private int logLocationMode;
        /// <summary>
        /// Action Settings Dictionary.
        /// </summary>
        private SerializableDictionary<string, ActionOption> actionSettings;
        /// <summary>
        /// Singleton, Instance of Settings.
        /// </summary>
        [NonSerialized]
        private static AppGlobalSettings _instance;
        /// <summary>
        /// Initializes a new instance of the AppGlobalSetting class.
        /// </summary>
        public AppGlobalSettings()
        {
            AppUIMode = 0;
            // This is the default log file name; the log location mode and folder defaults are set
            // below.
            logFileName = "savelog.csv";
            actionSettings = new SerializableDictionary<string, ActionOption>();
            // The chained assignment sets the four toolbar flags and the status bar flag to true.
            bool def = this.StatusBarVisible = this.ImageToolbarVisible = this.ActionToolbarVisible = this.JobToolbarVisible = this.ScanToolbarVisible = true;

            // The custom log folder defaults to the user's Personal folder, replacing the
            // empty-string initializer.
            this.CustomLogFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.LogLocationMode = 0;
        }
        /// <summary>
        /// Gets or Sets Scan Tool Bar Indication.
        /// </summary>
        public bool ScanToolbarVisible { get; set; }
        /// <summary>
        /// Gets or Sets Job Tool Bar Indication.
        /// </summary>
        public bool JobToolbarVisible { get; set; }
        /// <summary>
        /// Gets or Sets Action Tool Bar Indication.
        /// </summary>
        public bool ActionToolbarVisible { get; set; }
        /// <summary>
        /// Gets or Sets Image Tool Bar Indication.
        /// </summary>
        public bool ImageToolbarVisible { get; set; }
        /// <summary>
        /// Gets or Sets Status Bar Indication.
        /// </summary>
        public bool StatusBarVisible { get; set; }
        /// <summary>
        /// Gets or Sets Maximized Indication.
        /// </summary>
        public bool IsMaximized { get; set; }
        /// <summary>
        /// Gets or Sets Window Width.
        /// </summary>
        public int WindowWidth { get; set; }
        /// <summary>
        /// Gets or Sets Window Height.
        /// </summary>
        public int WindowHeight { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to output log.
        /// </summary>
        /// <value> true - output. </value>
        public bool ShouldOutputLog
        {
            get
            {
                return this.shouldOutputLog;
            }

            set
            {
                this.shouldOutputLog = value;
            }
        }
        /// <summary>
        /// Gets or sets action setting.
        /// </summary>
        public SerializableDictionary<string, ActionOption> ActionOptions
        {
            get
            {
                // Returns the live dictionary, so callers edit entries in place; the setter swaps
                // in a whole new dictionary.
                return actionSettings;
            }
            set
            {
                actionSettings = value;
            }
        }
        /// <summary>
        /// Gets or sets a value of CustomLogFolder.
        /// </summary>
        public string CustomLogFolder
        {
            get
            {
                return this.customLogFolder;
            }

            set
            {
                this.customLogFolder = value;
            }
        }
        /// <summary>
        /// Gets or sets the mode of log file location.
        /// </summary>
        public int LogLocationMode
        {
            get
            {
                return this.logLocationMode;
            }

            set
            {
                this.logLocationMode = value;
            }
        }
        /// <summary>
        /// Gets or sets UI mode.
        /// </summary>
        public int AppUIMode
        {
            get
            {
                return appMode;
            }

            set
            {
                appMode = value;
            }
        }
        /// <summary>
        /// Gets or sets last selected scanner's driver name.
        /// Not allow to be a null string, empty string indicates null. 
        /// </summary>
        public string LastSelectedScanner
        {
            get
            {
                // The setter does not check its value, so keeping it non-null is up to callers;
                // the default is an empty string, meaning no scanner.
                return this.lastSelectedScanner;
            }

            set
            {
                this.lastSelectedScanner = value;
            }
        }
        /// <summary>
        /// Gets or sets value of LogFileName.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return logFileName;
            }

            set
            {
                logFileName = value;
            }
        }
        /// <summary>
        /// Custom Folder of Log.
        /// </summary>
        private string customLogFolder = string.Empty;
        /// <summary>
        /// Last Selected Scanner.
        /// </summary>
        private string lastSelectedScanner = string.Empty;
        /// <summary>
        /// Gets or sets instance of AppGlobalSetting.
        /// </summary>
        [XmlIgnore]
        public static AppGlobalSettings Instance
        {
            get
            {
                // The instance is created on first read; assigning null makes the next read create
                // a fresh default object.
                if (_instance == null) _instance = new AppGlobalSettings();
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        /// <summary>
        /// Load From xml file.
        /// </summary>
        public static void LoadFromXmlFile()
        {
            // GetSettingPath creates the folder if it is missing, so only the file itself can be
            // absent here.
            string path = GetSettingPath();
            try
            {
                // A missing file raises FileNotFoundException, which is an IOException, so it is
                // caught below and Instance stays as it was.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // DTDs are skipped and no external resources are resolved while the file is
                    // read.
                    readerSettings.DtdProcessing = DtdProcessing.Ignore;
                    readerSettings.XmlResolver = null;
                    using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(AppGlobalSettings));
                        object obj = serializer.Deserialize(reader);
                        // The shared instance is replaced as a whole, so references held to the
                        // old object no longer see later changes.
                        Instance = (AppGlobalSettings)obj;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // ignored.
            }
            catch (IOException)
            {
                // ignored.
            }
            catch (SerializationException)
            {
                // ignored.
            }
            catch (SecurityException)
            {
                // ignored.
            }
        }
        /// <summary>
        /// Save to xml file.
        /// </summary>
        public static void SaveToXmlFile()
        {
            // Unlike LoadFromXmlFile, the path is computed inside the try, so folder-creation
            // failures of the caught kinds are ignored too.
            try
            {
                string path = GetSettingPath();

                // FileMode.Create truncates an existing file, so the file holds only the latest
                // settings.
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AppGlobalSettings));
                    // The static Instance property is marked XmlIgnore, so it is not written
                    // inside the file.
                    serializer.Serialize(stream, Instance);
                }
            }
            catch (IOException)
            {
                // ignored.
            }
            catch (SerializationException)
            {
                // ignored.
            }
            catch (SecurityException)
            {
                // ignored.
            }
        }
        /// <summary>
        /// Gets the path of the setting file, creating its folder if needed.
        /// </summary>
        /// <returns> path. </returns>
        private static string GetSettingPath()
        {
            // The file ends up at <ApplicationData>\Mivolix\Document Capture\Document
            // Capture.config.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix\\Document Capture");
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(path);
            }

            path += "\\Document Capture.config";
            return path;
        }
    }
}
