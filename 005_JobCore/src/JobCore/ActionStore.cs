/*
 * Keeps one ActionManager per action type, keyed by type id: built-in no-action and open-folder
 * managers, plus one per factory setting file. Each type's list of actions is stored in
 * actionTable.ini under Location, and each action's own settings live in <action id>.xml in the
 * same folder. Load(), CreateAction and the table save inside Update throw
 * InvalidOperationException when Location is empty. Update replaces a type's actions by deleting
 * their old xml files, saving the new ones and rewriting the table.
 */
using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace JobCore {
	public class ActionStore {

		private const string ActionTableFile = "actionTable.ini";
		private const string FileExtention = ".xml";
		public string Location { get; set; }

		private Dictionary<Guid, ActionManager> actionManagerList = new Dictionary<Guid, ActionManager>();
		public ActionStore(string[] factorySettingFiles) {
			this.InitializeActionFactory(factorySettingFiles);
		}

		private void InitializeActionFactory(string[] factorySettingFiles) {
			ActionManager nullaction = new NullActionManager();
			ActionManager openfolder = new OpenFolderActionManager();

			actionManagerList.Add(nullaction.TypeId, nullaction);
			actionManagerList.Add(openfolder.TypeId, openfolder);

			// Dictionary.Add throws ArgumentException on a repeated type id, so two factory files
			// with the same TypeId, or one using a built-in id, make construction fail.
			foreach (string file in factorySettingFiles) {
				ActionManager manager = new ActionManager(file);
				actionManagerList.Add(manager.TypeId, manager);
			}
		}

		/// <summary>
		/// A manager with two actions writes item0000 and item0001 holding their Uids plus count=2,
		/// and each action gets a section named by its Uid that holds its name and TypeId.
		/// </summary>
		private static void StoreActions(IniDocument doc, ActionManager actionManager) {
			int counter = 0;
			foreach (ActionProject action in actionManager.Actions) {
				StoreActionEntry(doc, counter, action);
				counter++;
			}

			doc.SetValueAsInt(actionManager.TypeId.ToString(), "count", counter);
		}

		private static void StoreActionEntry(IniDocument doc, int entryIndex, ActionProject action) {
			string actionIdString = action.Uid.ToString();
			string typeIdString = action.TypeId.ToString();

			doc.SetValueAsString(actionIdString, "name", action.Name);
			doc.SetValueAsString(actionIdString, "TypeId", typeIdString);
			doc.SetValueAsString(typeIdString, "item" + entryIndex.ToString("D4", CultureInfo.InvariantCulture), actionIdString);
		}

		public void Load() {
			if (string.IsNullOrEmpty(this.Location)) {
				throw new System.InvalidOperationException("Location is empty");
			}

			Load(System.IO.Path.Combine(Location, ActionTableFile));
		}

		private void Save() {
			if (string.IsNullOrEmpty(this.Location)) {
				throw new System.InvalidOperationException("Location is empty");
			}

			Save(System.IO.Path.Combine(Location, ActionTableFile));
		}

		/// <summary>
		/// Builds a fresh document from the registered managers, listing each type id under
		/// ActionTypes as TypeId0000, TypeId0001 and so on in dictionary order, together with its
		/// Module entry and its actions.
		/// </summary>
		public void Save(string actionTableIniFile) {
			IniDocument doc = new IniDocument();

			doc.SetValueAsInt("ActionTypes", "count", actionManagerList.Count);

			int index = 0;
			foreach (ActionManager actionManager in actionManagerList.Values) {
				doc.SetValueAsString(
					"ActionTypes",
					"TypeId" + index.ToString("D4", CultureInfo.InvariantCulture),
					actionManager.TypeId.ToString());
				doc.SetValueAsString(
					actionManager.TypeId.ToString(),
					"Module",
					actionManager.ExtModule);

				StoreActions(doc, actionManager);

				index++;
			}
			doc.Save(actionTableIniFile);
		}

		/// <summary>
		/// Only managers already registered are filled; type sections in the file with no matching
		/// manager are ignored, and the ActionTypes list is not read.
		/// </summary>
		public void Load(string actionTableIniFile) {
			IniDocument doc = new IniDocument();

			doc.Load(actionTableIniFile);

			foreach (ActionManager actionManager in actionManagerList.Values) {
				LoadActions(doc, actionManager);
			}
		}

		private static void LoadActions(IniDocument doc, ActionManager actionManager) {
			string sectionName = actionManager.TypeId.ToString();
			// A type with no count entry reads 0, so its action list is replaced by an empty one.
			int count = doc.GetValueAsInt(actionManager.TypeId.ToString(), "count", 0);
			List<ActionProject> actions = new List<ActionProject>();

			for (int i = 0; i < count; i++) {
				string id = doc.GetValueAsString(sectionName, "item" + i.ToString("D4", CultureInfo.InvariantCulture), string.Empty);
				ActionProject action = CreateAction(doc, sectionName, id);

				// Items with an empty id are dropped; a malformed Guid in the file throws
				// FormatException from CreateAction.
				if (action != null) {
					actions.Add(action);
				}
			}

			actionManager.SetActions(actions.ToArray());
		}

		private static ActionProject CreateAction(IniDocument doc, string typeId, string id) {
			if (string.IsNullOrEmpty(id)) {
				return null;
			}

			return new ActionProject {
				TypeId = new Guid(typeId),
				Uid = new Guid(id),
				Name = doc.GetValueAsString(id, "name", string.Empty),
			};
		}

		/// <summary>
		/// Returns null for an unregistered type; otherwise the manager receives
		/// &lt;Location&gt;\&lt;actionUid&gt;.xml as the settings file.
		/// </summary>
		public IAction CreateAction(Guid typeId, Guid actionUid) {
			if (!string.IsNullOrEmpty(Location)) {
				if (actionManagerList.ContainsKey(typeId)) {
					return actionManagerList[typeId].CreateAction(System.IO.Path.Combine(Location, actionUid.ToString() + FileExtention));
				}
			}
			else {
				throw new System.InvalidOperationException("Please initialize database location before calling this method.");
			}

			return null;
		}

		public ActionManager GetAcionManager(Guid typeId) {
			if (actionManagerList.ContainsKey(typeId)) {
				return actionManagerList[typeId];
			}

			return null;
		}

		/// <summary>
		/// typeId must name a registered manager. The old xml files go first, then each new action
		/// is saved as &lt;Id&gt;.xml and converted to an ActionProject, and finally the whole
		/// table is rewritten through Save.
		/// </summary>
		public void Update(Guid typeId, IAction[] actions) {
			ActionProject[] newActions = new ActionProject[actions.Length];
			ActionManager targetManager = GetAcionManager(typeId);

			DeleteActionSettings(targetManager);

			if (!string.IsNullOrEmpty(Location)) {
				// Creates the folder if needed, so that action.Save below has somewhere to write.
				System.IO.Directory.CreateDirectory(Location);
			}

			int index = 0;

			foreach (IAction action in actions) {
				newActions[index] = new ActionProject(action);

				string file = System.IO.Path.Combine(Location, action.Id.ToString() + FileExtention);

				action.Save(file);
				index++;
			}

			targetManager.SetActions(newActions);

			this.Save();
		}

		/// <summary>
		/// A file that can't be deleted because of an I/O or access error is left in place without
		/// an error.
		/// </summary>
		private void DeleteActionSettings(ActionManager targetManager) {
			foreach (ActionProject p in targetManager.Actions) {
				string fullName = System.IO.Path.Combine(Location, p.Uid.ToString() + FileExtention);

				if (System.IO.File.Exists(fullName)) {
					try {
						System.IO.File.Delete(fullName);
					}
					catch (IOException) {
						// Various reasons...please check the message.
					}
					catch (UnauthorizedAccessException) {
						// In the event of either no access or inadequate rights to access and open the file
					}
				}
			}
		}
		/// <summary>
		/// Yields the managers lazily, in dictionary order.
		/// </summary>
		public IEnumerable<ActionManager> Item {
			get {
				foreach (ActionManager am in actionManagerList.Values) {
					yield return am;
				}
				yield break;
			}
		}
		/// <summary>
		/// Open-folder actions need no settings file: CreateAction ignores the path and returns a
		/// fresh action, and the manager's OrderHint is -1.
		/// </summary>
		private class OpenFolderActionManager : ActionManager {

			private static Guid OpenFolderActionTypeId =  new Guid("893E1127-852A-4032-977B-3DD51C30B294");

			public OpenFolderActionManager() : base(OpenFolderActionTypeId, Properties.Resources.String_OpenFolder) {
				this.OrderHint = -1;
			}
			public override bool CanCreateEmptyAction {
				get {
					return true;
				}
			}

			public override IAction CreateAction(string file) {
				return new SimpleOpenFolderAction();
			}

			private class SimpleOpenFolderAction : IAction {

				private string targetFolder;

				/// <summary>
				/// Starting the quoted folder path lets the shell open it; the returned Process is
				/// only disposed.
				/// </summary>
				private void OpenFolderWithExplorer() {
					using (Process process = Process.Start("\"" + targetFolder + "\"")) {
						// Throw away
					}
				}
				#region IAction Members

				/// <summary>
				/// Only the first added file decides the folder: its directory is used, or its
				/// BaseFolder property when that names an existing directory; any failure reading
				/// BaseFolder keeps the file's directory.
				/// </summary>
				public void AddFile(IFileInfo fileInfo) {
					if (!string.IsNullOrEmpty(this.targetFolder)) {
						return;
					}

					this.targetFolder = System.IO.Path.GetDirectoryName(fileInfo.FileName);

					try {
						string basefolder = (string)fileInfo.GetProperty("BaseFolder");

						if (Directory.Exists(basefolder)) {
							this.targetFolder = basefolder;
						}
					}
					catch (Exception) {
						// Nothing to do.
					}
				}

				public bool Cancel() {
					return true;
				}

				/// <summary>
				/// Progress 100 is raised only after the folder was opened, so an exception from
				/// Process.Start skips it.
				/// </summary>
				public void DoAction() {
					this.OpenFolderWithExplorer();

					if (this.ProgressChanged != null) {
						this.ProgressChanged(this, new ProgressChangedEventArgs(100, null));
					}
				}

				public Guid Id {
					get {
						return Guid.Empty;
					}
					set {
					}
				}

				public string Name {
					get {
						return string.Empty;
					}
					set {
					}
				}

				public event ProgressChangedEventHandler ProgressChanged;

				public void Save(string fileName) {
				}

				/// <summary>
				/// A string BaseFolder replaces the target at any time, even after AddFile; other
				/// names and non-string values are ignored.
				/// </summary>
				public void SetParameter(string name, object value) {
					if (name == "BaseFolder") {
						if (value is string) {
							this.targetFolder = (string)value;
						}
					}
				}

				public Guid TypeId {
					get {
						return ActionStore.OpenFolderActionManager.OpenFolderActionTypeId;
					}
				}

				#endregion
			}
		}

		/// <summary>
		/// The no-action type is registered under Guid.Empty with OrderHint -99; its actions accept
		/// files and report 100 percent progress without doing anything else.
		/// </summary>
		private class NullActionManager : ActionManager {
			private static Guid OpenFolderActionTypeId = Guid.Empty;

			public NullActionManager() : base(OpenFolderActionTypeId, Properties.Resources.Label_TakeNoAction) {
				this.OrderHint = -99;
			}
			public override bool CanCreateEmptyAction {
				get {
					return true;
				}
			}

			public override IAction CreateAction(string file) {
				return new NullAction();
			}

			private class NullAction : IAction {

				#region IAction Members

				public void AddFile(IFileInfo fileInfo) {
				}

				public bool Cancel() {
					return true;
				}

				public void DoAction() {
					if (this.ProgressChanged != null) {
						this.ProgressChanged(this, new ProgressChangedEventArgs(100, null));
					}
				}

				public Guid Id {
					get {
						return Guid.Empty;
					}
					set {
					}
				}

				public string Name {
					get {
						return string.Empty;
					}
					set {
					}
				}

				public event ProgressChangedEventHandler ProgressChanged;

				public void Save(string fileName) {
				}

				public void SetParameter(string name, object value) {
				}

				public Guid TypeId {
					get {
						return ActionStore.NullActionManager.OpenFolderActionTypeId;
					}
				}

				#endregion
			}

		}
	}
}
