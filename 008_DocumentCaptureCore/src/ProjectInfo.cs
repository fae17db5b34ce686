/*
 * Holds one scan job's settings and moves them between an INI document and the object. The
 * file-loading constructor reads ids, flags, target-application entries and scan settings, and
 * works out which .scp file holds the scan settings and which icon to use. SaveProperties writes
 * the same keys back and always moves the scan settings to a Uid-named .scp beside the job file.
 * IsActionValid checks through the registry that the target application exists, DeleteProjectFile
 * removes the job's files, and a lazily created dictionary carries extra values attached by the
 * host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace DocumentCapture.Core
{
	public class ProjectInfo : ProjectInfoBase
	{
		ScanSetting scanSettings;
		/// <summary>
		/// Scanñ?é¶ï®
		/// </summary>
		public ScanSetting ScanProfile
		{
			get
			{
				return scanSettings;
			}
			set
			{
				scanSettings = value;
			}
		}

		string scanSettingPath;
		/// <summary>
		/// í«â¡ï€ë∂ê›íËÇÇ®Ç±Ç»Ç§ê›íËÉtÉ@ÉCÉãÇÃîz
		/// </summary>
		public string ScanSettingFile
		{
			get
			{
				return scanSettingPath;
			}
			protected set
			{
				scanSettingPath = value;
			}
		}

		bool predefined;

		public string IconFile { get; set; }

		public bool Predefined
		{
			get
			{
				return predefined;
			}
			protected set
			{
				predefined = value;
			}
		}

		public bool DeleteFileAfterSent { get; set; }

		public string AppRegKey { get; protected set; }

		public string AppExeName { get; protected set; }

		public string CmdOption { get; set; }

		/// <summary>
		/// Only action Id 900 is checked against the registry through ValidateActionIsInstalled;
		/// every other Id counts as valid without any lookup.
		/// </summary>
		public bool IsActionValid
		{
			get
			{
				if (Action.Id == 900)
				{
					return ValidateActionIsInstalled();
				}
				else
				{
					return true;
				}
				
			}
		}

		public int ShowFlag { get; set; }

		public int OrderHint { get; set; }

		/// <summary>
		/// Creates a project with default scan settings and the given Uid
		/// </summary>
		/// <param name="uid"></param>
		public ProjectInfo(Guid uid)
		{
			Predefined = false;
			this.ScanSettingFile = string.Empty;
			this.ScanProfile = new ScanSetting();
			ScanProfile.ResolutionIndex = ResolutionIndex.Low;
			ScanProfile.DocumentSource = DocumentSource.Auto;
			ScanProfile.PaperSize = PaperSize.AutoDetect;
			ScanProfile.ImageType = ImageType.Auto;

			this.ProjectTypeMask = 3;
			this.Uid = uid;
		}

		public ProjectInfo()
		{
			Predefined = false;
			this.ScanSettingFile = string.Empty;
			this.ScanProfile = new ScanSetting();
			ScanProfile.ResolutionIndex = ResolutionIndex.Low;
			ScanProfile.DocumentSource = DocumentSource.Auto;
			ScanProfile.PaperSize = PaperSize.AutoDetect;
			ScanProfile.ImageType = ImageType.Auto;

			this.ProjectTypeMask = 3;
		}


		/// <summary>
		/// ScanSettingFile is reset to empty rather than copied, so the copy has no .scp path until
		/// SaveProperties gives it one. The copy also gets its own ScanSetting built from the
		/// source's.
		/// </summary>
		public ProjectInfo(ProjectInfo pi)
			: base(pi)
		{
			this.ScanSettingFile = string.Empty;
			this.Predefined = pi.Predefined;
			this.CmdOption = pi.CmdOption;
			this.AppRegKey = pi.AppRegKey;
			this.AppExeName = pi.AppExeName;
			this.IconFile = pi.IconFile;
			this.ShowFlag = pi.ShowFlag;
			this.DeleteFileAfterSent = pi.DeleteFileAfterSent;
			this.ScanProfile = new ScanSetting(pi.ScanProfile);
			this.OrderHint = pi.OrderHint;
		}

		/// <summary>
		/// ÉvÉçÉWÉFÉNÉgÉtÉ@ÉCÉãÇÃÉpÉXÉfÅ[É^ÇÃì«Ç›çûÇ›
		/// </summary>
		/// <param name="fileName">Project file name</param>
		public ProjectInfo(string fileName, bool predfined)
		{
			Predefined = predfined;

			ProjectFile = fileName;

			IniDocument doc = new IniDocument();
			doc.Load(fileName);

			// A file with no ProjectUid gets a fresh random Guid on every load, so its Uid-based
			// .scp name changes between loads. Malformed Guid text makes the Guid constructor
			// throw FormatException.
			this.Id = doc.GetValueAsInt(LaunchKey, "ProjectID", 0);
			this.Uid = new Guid(doc.GetValueAsString(LaunchKey, "ProjectUid", Guid.NewGuid().ToString()));
			this.Action = new ActionProject();
			this.Action.Id = doc.GetValueAsInt(LaunchKey, "ActionID", 0);
			this.Action.Uid = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionUid", Guid.Empty.ToString()));
			this.Action.TypeId = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionTypeId", Guid.Empty.ToString()));

			// Show and ProjectType are parsed as base 16, and Convert.ToInt32 accepts a leading
			// "0x". For example, "0x1F" gives 31, and a missing key gives "0x0", which is 0.
			this.ShowFlag = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "Show", "0x0").Trim(), 16);
			this.ProjectTypeMask = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "ProjectType", "0x0").Trim(), 16);
			this.ScanSettingFile = doc.GetValueAsString(LaunchKey, "ScanSetting", "");
			// The scan-settings path is tried in this order: the ScanSetting key, then
			// <jobname>.scp beside the job file, then <Uid>.scp beside it. For jobs\a.ini with no
			// key and no jobs\a.scp, the result is jobs\<Uid>.scp, and it is used even if that
			// file does not exist either.
			if (string.IsNullOrEmpty(ScanSettingFile))
			{
				ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".scp");
				if (!File.Exists(ScanSettingFile))
				{
					ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Uid.ToString() + ".scp");
				}
			}
			this.ScanProfile = new ScanSetting(ScanSettingFile);
			this.OrderHint = doc.GetValueAsInt(LaunchKey, "OrderHint", 0);

			AppRegKey = doc.GetValueAsString(EventLaunchKey, "Reg", "");
			AppExeName = doc.GetValueAsString(EventLaunchKey, "Path", "");
			CmdOption = doc.GetValueAsString(EventLaunchKey, "Option", "");
			DeleteFileAfterSent = doc.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) != 0;
			LoadCaptionString(fileName);

			// Load icon file after capabilities are loaded
			string dir = System.IO.Path.GetDirectoryName(fileName);
			LoadIcon(fileName, doc, dir);
		}

		/// <summary>
		/// An empty Icon key becomes &lt;dir&gt;\&lt;jobname&gt;\icon.png only for predefined jobs.
		/// A user job with no Icon key keeps an empty IconFile.
		/// </summary>
		void LoadIcon(string fileName, IniDocument doc, string dir)
		{
			string iconFile = doc.GetValueAsString(LaunchKey, "Icon", "");
			if (String.IsNullOrEmpty(iconFile))
			{
				if (Predefined)
				{
					iconFile = dir + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
				}
			}
			IconFile = iconFile;
		}

		/// <summary>
		/// Predefined jobs, including the one from CreateNullProject, throw here. The method
		/// returns silently when either path is empty. File.Delete does not fail on missing files.
		/// Any IOException stops the remaining steps without reporting, and this includes
		/// Directory.Delete on a folder that is not empty, because the call is not recursive.
		/// </summary>
		public void DeleteProjectFile()
		{
			if (Predefined) throw new InvalidOperationException();
			if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(ProjectFile)) return;

			try
			{
				File.Delete(ProjectFile);
				File.Delete(ScanSettingFile);
				ScanProfile.DeleteSetting(Path.GetDirectoryName(ProjectFile));
				if (File.Exists(CaptionFileName)) File.Delete(CaptionFileName);

				var dirPath = Path.GetDirectoryName(CaptionFileName);
				if (Directory.Exists(dirPath)) Directory.Delete(dirPath);
			}
			catch (IOException)
			{ }
		}

		/// <summary>
		/// îCà”ÇÃè·ï˙âªÇémóß
		/// Capability Çinitialize çœÇ›Ç≈Ç»ÇØÇÍÇŒÇ»ÇÁÇ»Ç¢
		/// </summary>
		/// <param name="document"></param>
		protected override void SaveProperties(IniDocument document)
		{
			// Base properties are written first, then this class's keys. ProjectAppName is always
			// written as empty.
			base.SaveProperties(document);
			document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
			document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);
			document.SetValueAsString(EventLaunchKey, "Reg", AppRegKey);
			document.SetValueAsString(EventLaunchKey, "Path", AppExeName);
			document.SetValueAsString(EventLaunchKey, "Option", CmdOption);
			document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty); // èúãé

			// ProjectFile must already be set. Every save renames the scan settings to <Uid>.scp
			// in the job file's folder and writes them there. A job loaded from <jobname>.scp is
			// therefore saved to a different file, and the old file is not removed.
			ScanSettingFile = System.IO.Path.GetDirectoryName(ProjectFile) + System.IO.Path.DirectorySeparatorChar + Uid.ToString() + ".scp";
			document.SetValueAsString(LaunchKey, "ScanSetting", ScanSettingFile);
			ScanProfile.Save(ScanSettingFile);
		}

		private bool ValidateActionIsInstalled()
		{
			try
			{
				string key = AppRegKey;
				string value = String.Empty;
				// AppRegKey may have the form "key,valueName". With no comma, or with more than
				// one comma, the whole string is used as the key and the value name is empty,
				// which reads the key's default value.
				if (AppRegKey.IndexOf(',') >= 0)
				{
					string[] results = AppRegKey.Split(new char[] { ',' });
					if (results.Length == 2)
					{
						key = results[0];
						value = results[1];
					}
				}

				// Registry.GetValue returns null when the key is absent and the empty-string
				// default when the value is absent. File.Exists is false for both, so the result
				// is false.
				string temppath = (String)Registry.GetValue(key, value, String.Empty);
				return File.Exists(temppath);
			}
			catch (SecurityException)
			{
				// Do nothing
			}

			return false;
		}
		#region Factory
		/// <summary>
		/// Builds the placeholder "Job" with an empty Uid, Id 0 and type mask 1 instead of the
		/// usual 3. It is marked predefined, so it cannot be deleted.
		/// </summary>
		public static ProjectInfo CreateNullProject()
		{
			ProjectInfo p = new ProjectInfo();
			p.Name = "Job";
			p.Predefined = true;
			p.Id = 0;
			p.Uid = Guid.Empty;
			p.ProjectTypeMask = 1;
			return p;
		}
		#endregion

		/// <summary>
		/// Created only on the first set. A repeated key overwrites the earlier value, and a null
		/// key throws ArgumentNullException.
		/// </summary>
		Dictionary<string, object> attachedActionProperties;
		public void SetAttchedActionProperties(string key, object value)
		{
			if (attachedActionProperties == null)
			{
				attachedActionProperties = new Dictionary<string, object>();
			}
			attachedActionProperties[key] = value;
		}

		/// <summary>
		/// Returns null both for an unknown key and for a key stored with a null value, so callers
		/// cannot tell the two apart.
		/// </summary>
		public object GetAttachedActionProperty(string key)
		{
			if (attachedActionProperties == null) return null;
			if (attachedActionProperties.ContainsKey(key))
			{
				return attachedActionProperties[key];
			}
			return null;
		}

		/// <summary>
		/// Returns the keys of attached ActionProperties
		/// Won't include ProjectAction, Action, StoredInfo
		/// Only information attached by IDCAttachActionDataXXX APIs will be contained
		/// </summary>
		public IEnumerable<string> AttachedActionPropertyKeys
		{
			// Keys are yielded lazily from the live dictionary. Setting a property while this
			// sequence is being enumerated throws InvalidOperationException on the next step.
			get
			{
				if (attachedActionProperties != null)
				{
					foreach (var key in attachedActionProperties.Keys)
					{
						yield return key;
					}
				}
			}
		}
	}

    /// <summary>
    /// Plain holder for the target action's name, numeric Id, setting location, Uid and TypeId.
    /// ProjectInfo fills Id, Uid and TypeId from the ActionID, ExtActionUid and ExtActionTypeId
    /// keys.
    /// </summary>
    public class ActionProject
    {
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        private int id;

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
        private string basePath;
        
        public string SettingBaseLocation
        {
            get { return basePath; }
            set { basePath = value; }
        }

        private Guid uid;
        public Guid Uid
        {
            get { return uid; }
            set { uid = value; }
        }
        private Guid typeId;
        public Guid TypeId
        {
            get { return typeId; }
            set { typeId = value; }
        }

        public ActionProject()
        {
        }

        public ActionProject(object action)
        {
            Debug.Assert(false);
        }

        /// <summary>
        /// The second Guid is stored as Uid, and Name, Id and SettingBaseLocation keep their
        /// defaults.
        /// </summary>
        public ActionProject(Guid typeId, Guid destinationUid)
        {
            this.TypeId = typeId;
            this.Uid = destinationUid;
        }

	}
}
