/*
 * Describes plug-in actions read from INI-style action files and creates their action objects and
 * setting screens from external assemblies. An ActionManager built from a file path reads the
 * action's caption, module names, type id, accepted save formats and flags. An empty path instead
 * gives the no-action entry, which accepts every format. CreateAction, CreateRunnerForm and
 * CreateSettingForm load the named module from beside the running assembly, create a factory by a
 * fixed type name and pass it TypeId. ActionProject records one saved action, and SetActions and
 * Actions keep a list of them on the manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Mivolix.Action;
using DocumentCapture.Core;

namespace DocumentCapture
{
#if DC_OWN_ACTIONPROJECT // built from DocumentCapture.Core (008), which 003 also reads
	/// <summary>
	/// The constructor taking an IAction copies its Name, its Id into Uid and its TypeId, and
	/// leaves the int Id and SettingBaseLocation at their defaults.
	/// </summary>
	public class ActionProject
	{
		public string Name
		{
			get;
			set;
		}
		public int Id
		{
			get;
			set;
		}
		public string SettingBaseLocation
		{
			get;
			set;
		}
		public Guid Uid
		{
			get;
			set;
		}
		public Guid TypeId
		{
			get;
			set;
		}
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ActionProject()
		{

		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ActionProject(IAction action)
		{
			this.Name = action.Name;
			this.Uid = action.Id;
			this.TypeId = action.TypeId;
		}
	}
#endif
	/// <summary>
	/// アクションファイルの情報を管理するクラス
	/// </summary>
	public class ActionManager
	{
		private const string WildCard = "*";
		private List<ActionProject> actions = new List<ActionProject>();

		#region メンバ 
		public bool CanDeleteFile
		{
			get;
			protected set;
		}

		public string IconFile
		{
			get;
			protected set;
		}

		public string ExtModule
		{
			get;
			protected set;
		}
		public string ExtensionUIModule
		{
			get;
			protected set;
		}
		/// <summary>
		/// Always false here; a derived manager may override it.
		/// </summary>
		public virtual bool CanCreateEmptyAction
		{
			get 
			{
				return false;
			}
		}

		public string Name
		{
			get;
			protected set;
		}

		public int Id
		{
			get;
			protected set;
		}

		private SaveFormat[] supportedFileTypes = new SaveFormat[0];

		public string SettingBaseLocation
		{
			get;
			protected set;
		}

		public Guid TypeId
		{
			get;
			protected set;
		}

		public string Icon32File
		{
			get;
			protected set;
		}
		public bool HasSettingUI
		{
			get 
			{
				// A setting screen exists exactly when an ExtUIModule value was read, the same
				// check CreateRunnerForm and CreateSettingForm make before loading the module.
				return !String.IsNullOrEmpty(ExtensionUIModule);
			}
		}
		public bool IsSaveReuired
		{
			get 
			{
				// Every type id except this fixed one reports that saving is required, so the
				// no-action entry, whose TypeId is Guid.Empty, reports true.
				Guid singleAction = new Guid("4BC1135B-AFE0-483f-8B86-1F5DA1314D55");
				return this.TypeId != singleAction;
			}
		}

		public bool Enabled
		{
			get;
			set;
		}

		public int OrderHint
		{
			get;
			set;
		}
#endregion
		public ActionManager(string file)
		{
			// A null or empty path builds the no-action entry instead of reading a file.
			if (String.IsNullOrEmpty(file))
			{
				NullInit();
			}
			else
			{
				IniDocument iniDoc = new IniDocument();
				iniDoc.Load(file);

				string actionDir = Path.GetDirectoryName(file);
				this.Name = ProjectUtility.LoadString(actionDir, Path.GetFileNameWithoutExtension(file), "Caption");
				this.ExtensionUIModule = iniDoc.GetValueAsString("Launch_Win", "ExtUIModule", string.Empty);
				this.ExtModule = iniDoc.GetValueAsString("Launch_Win", "ExtActionModule", string.Empty);
				// TypeId must hold a valid GUID string; with the empty default the Guid
				// constructor throws FormatException and the manager is not created.
				this.TypeId = new Guid(iniDoc.GetValueAsString("Launch", "TypeId", string.Empty));
				// Icons are looked for in a subfolder named after the action file: for Foo.ini in
				// folder D the paths are D\Foo\icon.png and D\Foo\icon32.png.
				this.IconFile = actionDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "icon.png";
				this.Icon32File = actionDir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(file) + Path.DirectorySeparatorChar + "icon32.png";

				// A missing AcceptableFileTypes value defaults to the wildcard, which accepts
				// every save format.
				string supportedFileExtensions = iniDoc.GetValueAsString("Launch", "AcceptableFileTypes", WildCard);
				this.supportedFileTypes = ParseAdiFileFormatFilter(supportedFileExtensions);
				// Any nonzero CanDeleteFile value counts as true.
				this.CanDeleteFile = (iniDoc.GetValueAsInt("Launch", "CanDeleteFile", 0) == 0) ? false : true;
				this.OrderHint = iniDoc.GetValueAsInt("Launch", "OrderHint", 0);

				this.Id = 900;
				// Only managers read from a file start enabled; the other construction paths leave
				// Enabled false.
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Builds an entry from a type id and name alone; it accepts every save format and has no
		/// module names, so the Create methods return null.
		/// </summary>
		public ActionManager(Guid typeId, string name)
		{
			this.Name = name;
			this.TypeId = typeId;
			this.supportedFileTypes = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));
		}

		/// <summary>
		/// 指定したファイルフィルタで扱うことができるフォーマットを取得する
		/// </summary>
		public static SaveFormat[] ParseAdiFileFormatFilter(string fileFormatFilter)
		{
			SaveFormat[] defaultValue = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));
			string[] formatNames = { "JPEG", "PDF", "BMP", "TIFF", "MultiTiff" };

			// Entries are comma separated and matched case-insensitively after trimming: "pdf,
			// Tiff,GIF" gives PDF and TIFF, and GIF is dropped.
			string[] filters = fileFormatFilter.Split(new char[] { ',' });
			if (filters.Length == 0)
			{
				return defaultValue;
			}
			// The wildcard is tested on the untrimmed first entry, and any entries after it are
			// ignored; if no entry matches a known name, the result is empty and IsSupported is
			// false for every format.
			if (filters[0] == WildCard) 
			{
				return defaultValue;
			}

			List<SaveFormat> formatList = new List<SaveFormat>();
			foreach (string filter in filters)
			{
				var saveRangeFormatName = filter.Trim();
				int index = Array.FindIndex(formatNames, value => string.Compare(value, saveRangeFormatName, StringComparison.OrdinalIgnoreCase) == 0);
				if (index >= 0) 
				{
					// The SaveFormat member is found from the matched name, so every name in
					// formatNames must also be a SaveFormat member.
					formatList.Add((SaveFormat)Enum.Parse(typeof(SaveFormat), formatNames[index]));
				}
			}
			return formatList.ToArray();
		}

		private void NullInit()
		{
			this.Name = DocumentCaptureCore.Properties.Resources.Label_TakeNoAction; // 自動実行しない
			this.TypeId = Guid.Empty;
			this.supportedFileTypes = (SaveFormat[])Enum.GetValues(typeof(SaveFormat));
		}

		public SaveFormat[] GetSupportedFileFormat()
		{
			return supportedFileTypes;
		}

		public virtual IAction CreateAction(string file)
		{
			if(!String.IsNullOrEmpty(ExtModule)){
				try
				{
					// The module path is resolved against the folder of the running assembly, not
					// the current directory.
					var currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					Assembly assembly = Assembly.LoadFile(Path.Combine(currentPath, ExtModule));
					// The factory is created by this fixed type name; if the assembly has no such
					// type, CreateInstance returns null and so does this method.
					IActionFactory adiFactory = (IActionFactory)assembly.CreateInstance("Mivolix.Action.ActionFactory");
					if (adiFactory != null) 
					{
						return adiFactory.Create(TypeId, file);
					}
				}
				catch (FileLoadException)
				{
				}
				catch (BadImageFormatException)
				{
				}
				catch (FileNotFoundException w)
				{
					System.Diagnostics.Debug.WriteLine(w);
				}
				catch(InvalidOperationException x)
				{
					System.Diagnostics.Debug.WriteLine(x);
					// An InvalidOperationException from loading or creating the action deletes the
					// file that was passed in before null is returned.
					File.Delete(file);
				}
				catch (System.InvalidCastException)
				{
				}
			}
			// An empty ExtModule and every caught failure end here with null; exception types not
			// listed above reach the caller.
			return null;
		}

		public IActionRunnerUI CreateRunnerForm()
		{
			if (!String.IsNullOrEmpty(ExtensionUIModule))
			{
				try
				{
					var currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					Assembly assembly = Assembly.LoadFile(Path.Combine(currentPath, ExtensionUIModule));
					// Uses the same module lookup as CreateAction but with the SettingUIFactory
					// type; here TypeLoadException is caught, while an InvalidCastException from
					// the cast reaches the caller.
					IActionSettingUIFactory settingForm = (IActionSettingUIFactory)assembly.CreateInstance("Mivolix.Action.SettingUIFactory");
					if (settingForm != null) 
					{
						return settingForm.CreateRunnerUI(TypeId);
					}
				}
				catch (FileLoadException)
				{
				}
				catch (BadImageFormatException)
				{
				}
				catch (FileNotFoundException w)
				{
					System.Diagnostics.Debug.WriteLine(w);
				}
				catch(TypeLoadException)
				{
				}
			}
			return null;
		}

		public IActionSettingUI CreateSettingForm()
		{
			if (!String.IsNullOrEmpty(ExtensionUIModule))
			{
				try
				{
					var currentPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					Assembly assembly = Assembly.LoadFile(Path.Combine(currentPath, ExtensionUIModule));
					IActionSettingUIFactory settingForm = (IActionSettingUIFactory)assembly.CreateInstance("Mivolix.Action.SettingUIFactory");
					if (settingForm != null) 
					{
						// Same loading path as CreateRunnerForm, but returns the settings screen
						// instead of the runner screen.
						return settingForm.Create(TypeId);
					}
				}
				catch (FileLoadException)
				{
				}
				catch (BadImageFormatException)
				{
				}
				catch (FileNotFoundException w)
				{
					System.Diagnostics.Debug.WriteLine(w);
				}
				catch(TypeLoadException)
				{
				}
			}
			return null;
		}
		/// <summary>
		/// アクションプロジェクトの一覧を設定する
		/// </summary>
		public void SetActions(ActionProject[] newActions)
		{
			// The old list is always cleared, so passing null leaves it empty.
			actions.Clear();
			if (newActions != null)
			{
				actions.AddRange(newActions);
			}
		}

		public bool IsSupported(SaveFormat currentFormat)
		{
			SaveFormat[] supportedFormat = this.GetSupportedFileFormat();
			return (Array.FindIndex<SaveFormat>(supportedFormat, value => value == currentFormat) >= 0);		
		}

		public bool IsOnetimeActionSupported
		{
			get
			{
				// Checked against the disk on every read, and decided only by whether icon32.png
				// exists.
				return File.Exists(Icon32File);
			}
		}

		public IEnumerable<ActionProject> Actions
		{
			get
			{
				// Items are yielded lazily from the live list, so calling SetActions during
				// enumeration makes the list enumerator throw.
				foreach (ActionProject project in this.actions)
				{
					yield return project;
				}
			}
		}
	}
}
