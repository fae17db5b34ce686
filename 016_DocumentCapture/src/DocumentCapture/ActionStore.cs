/*
 * Keeps a registry of action managers keyed by type Guid and persists their action lists in one
 * INI table plus one XML file per action under Location. The constructor registers the two
 * built-in managers (no action, open folder) and one manager per factory settings file. Load reads
 * the table back into the registered managers, and Update swaps one type's actions, rewrites their
 * files and the table. CreateAction asks the matching manager to build a runnable action from its
 * file. Location must be set before Load, Update or CreateAction, which throw when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Mivolix.Action;
using DocumentCapture.Core;

namespace DocumentCapture
{
    public class ActionStore
    {
        /// <summary>
        /// File name of the action table, combined with Location by the parameterless Load and
        /// Save.
        /// </summary>
        private const string ActionTableFile = "actionTable.ini";
        /// <summary>
        /// Each action's settings live in Location as "&lt;action Uid&gt;.xml".
        /// </summary>
        private const string FileExtention = ".xml";

        private string location;
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// One manager per action type; the key is the manager's TypeId, so two managers with the
        /// same TypeId cannot coexist.
        /// </summary>
        private Dictionary<Guid, ActionManager> actionManagerList = new Dictionary<Guid, ActionManager>();

        public ActionStore(string[] factorySettingFiles)
        {
            InitializeActionFactory (factorySettingFiles);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so a factory settings file
        /// whose manager reports Guid.Empty or the open-folder type Guid makes construction fail.
        /// </summary>
        private void InitializeActionFactory(string[] factorySettingFiles)
        {
            ActionManager nullManeger = new NullActionManager();
            ActionManager openFolderManager = new OpenFolderActionManager();

            actionManagerList.Add(nullManeger.TypeId, nullManeger);
            actionManagerList.Add(openFolderManager.TypeId, openFolderManager);

            foreach (string iniFile in factorySettingFiles)
            {
                ActionManager factory = new ActionManager(iniFile);
                    actionManagerList.Add(factory.TypeId, factory);
            }
        }
        /// <summary>
        /// Writes every action of one manager into the table and then the manager's "count" key, so
        /// count always equals the number of "itemNNNN" entries written (zero for a manager with no
        /// actions).
        /// </summary>
        private static void StoreActions(IniDocument doc, ActionManager actionManager)
        {
            int itemCount = 0;
            foreach (ActionProject action in actionManager.Actions)
            {
                Debug.Assert(actionManager.TypeId == action.TypeId);
                StoreActionEntry(doc, itemCount, action);
                itemCount++;
            }
            doc.SetValueAsInt(actionManager.TypeId.ToString(), "count", itemCount);
        }

        /// <summary>
        /// Each action gets its own section named by its Uid holding name and TypeId, and its type
        /// section gets a zero-padded index entry pointing back to that Uid; entryIndex 7 becomes
        /// key "item0007".
        /// </summary>
        private static void StoreActionEntry(IniDocument doc, int entryIndex, ActionProject action)
        {
            string actionUid = action.Uid.ToString();
            string actionTypeId = action.TypeId.ToString();

            doc.SetValueAsString(actionUid, "name", action.Name);
            doc.SetValueAsString(actionUid, "TypeId", actionTypeId);
            doc.SetValueAsString(actionTypeId, "item" + entryIndex.ToString("D4", CultureInfo.InvariantCulture), actionUid);

        }

        /// <summary>
        /// Convenience overload that reads actionTable.ini from Location.
        /// </summary>
        public void Load() 
        {
            if (string.IsNullOrEmpty(Location))
            {
                throw new InvalidOperationException ("Location is empty");
            }
            Load (Path.Combine(Location, ActionTableFile));
        }

        /// <summary>
        /// Used by Update to rewrite the table in Location after an action list changes.
        /// </summary>
        private void Save()
        {
            if (string.IsNullOrEmpty(Location))
            {
                throw new InvalidOperationException ("Location is empty");
            }
            Save (Path.Combine (Location, ActionTableFile));
        }

        /// <summary>
        /// Builds a fresh document instead of editing the existing file, so sections of types no
        /// longer registered are dropped on save. Layout: [ActionTypes] count and TypeId0000...,
        /// then per type a section holding Module, count and item0000..., then per action a section
        /// holding name and TypeId.
        /// </summary>
        public void Save(string actionTableIniFile)
        {
            IniDocument doc = new IniDocument();
            doc.SetValueAsInt("ActionTypes", "count", actionManagerList.Count);

            int itemCount = 0;
            foreach (var item in actionManagerList.Values)
            {
                // Index keys are padded to four digits with the invariant culture, so manager 12
                // is written as "TypeId0012" whatever the current culture.
                doc.SetValueAsString("ActionTypes", "TypeId" + itemCount.ToString("D4",
                    CultureInfo.InvariantCulture), item.TypeId.ToString());

                doc.SetValueAsString(item.TypeId.ToString(), "Module", item.ExtModule);

                StoreActions(doc, item);

                itemCount++;
            }

            doc.Save (actionTableIniFile);
        }

        /// <summary>
        /// Only registered managers are filled; the ActionTypes list and Module keys are not read
        /// back, so types present in the file but not registered here are ignored. Each manager's
        /// action list is replaced, even when the file holds nothing for it.
        /// </summary>
        public void Load(string actionTableIniFile) 
        {
            IniDocument doc = new IniDocument();
            doc.Load(actionTableIniFile);

            foreach (var item in actionManagerList.Values)
            {
                LoadActions(doc, item);
            }
        }

        /// <summary>
        /// A missing section gives count 0, which sets an empty action list on the manager.
        /// </summary>
        private static void LoadActions(IniDocument doc, ActionManager actionManager)
        {
            string sectionName = actionManager.TypeId.ToString();

            int actionCount = doc.GetValueAsInt(actionManager.TypeId.ToString(), "count", 0);

            List<ActionProject> actions = new List<ActionProject>();

            for (int itemCount = 0; itemCount < actionCount; itemCount++)
            {
                // An absent index key yields an empty id, which CreateAction turns into null, so
                // gaps in the item sequence are skipped instead of adding empty actions.
                string actionId = doc.GetValueAsString(sectionName, "item" + itemCount.ToString("D4", 
                    CultureInfo.InvariantCulture), string.Empty);

                ActionProject action = CreateAction(doc, sectionName, actionId);

                if (action != null)
                {
                    actions.Add(action);
                }
            }
            actionManager.SetActions(actions.ToArray());
        }

        /// <summary>
        /// Rebuilds only the catalogue entry (type, Uid, name) from the table; the per-action XML
        /// is not touched here. new Guid throws FormatException when the section name or id is not
        /// a valid Guid string.
        /// </summary>
        private static ActionProject CreateAction(IniDocument doc, string typeId, string id)
        {
            if (string.IsNullOrEmpty (id))
            {
                return null;
            }
            return new ActionProject()
            {
                TypeId = new Guid (typeId),
                Uid = new Guid( id),
                Name = doc.GetValueAsString(id, "name", string.Empty)
            };
        }

        /// <summary>
        /// Returns null when no manager is registered for typeId; otherwise the manager receives
        /// the path "&lt;Location&gt;\&lt;actionUid&gt;.xml" and decides how to use it. Both
        /// built-in managers ignore the path.
        /// </summary>
        public IAction CreateAction(Guid typeId, Guid actionUid)
        {
            if (!string.IsNullOrEmpty (Location))
            {
                if (actionManagerList.ContainsKey (typeId))
                {
                    return actionManagerList[typeId].CreateAction(
                        Path.Combine(Location, actionUid.ToString() + FileExtention));
                }
            }
            else
            {
                throw new InvalidOperationException("Please initialize database location before calling this method.");
            }
            return null;
        }


        /// <summary>
        /// Returns null for an unregistered type instead of throwing.
        /// </summary>
        public ActionManager GetAcionManager(Guid typeId)
        {
            if (actionManagerList.ContainsKey(typeId))
            {
                return actionManagerList[typeId];
            }
            return null;
        }

        /// <summary>
        /// Replaces all actions of one type. Old XML files of that type are deleted first, so files
        /// of actions dropped from the new list disappear, and files of kept actions are then
        /// rewritten under the same Id. CreateDirectory does nothing when Location already exists.
        /// The manager's list is swapped only after every action has been saved, and the whole
        /// table is rewritten last.
        /// </summary>
        public void Update(Guid typeId, IAction[] actions)
        {
            ActionProject[] targetActions = new ActionProject[actions.Length];
            ActionManager targetManager = GetAcionManager(typeId);

            DeleteActionSettings(targetManager);

            if (!string.IsNullOrEmpty (Location))
            {
                Directory.CreateDirectory(Location);

            }

            int itemCount = 0;
            foreach (var item in actions)
            {
                // Each catalogue entry is built from the live action, while the action writes its
                // own settings to "<Id>.xml"; the built-in actions write nothing there.
                targetActions[itemCount] = new ActionProject (item);
                string actionUid = Path.Combine(Location, item.Id.ToString() + FileExtention);
                item.Save(actionUid);
                itemCount++;
            }
            
            targetManager.SetActions (targetActions);

            Save();
        }


        /// <summary>
        /// Deletion is best effort: an IOException or UnauthorizedAccessException leaves that file
        /// in place and the loop continues with the next one.
        /// </summary>
        private void DeleteActionSettings(ActionManager targetManager)
        {
            foreach (var item in targetManager.Actions)
            {
                string fileName = Path.Combine(Location, item.Uid.ToString() + FileExtention);
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (IOException)
                    {
                        //don't care ...
                    }
                    catch (UnauthorizedAccessException)
                    {
                        //don't care
                    }
                }
            }
        }

        /// <summary>
        /// Built-in manager whose actions open a folder in the shell after a scan. It needs no
        /// settings file, so CreateAction ignores its argument and every instance starts without a
        /// target folder.
        /// </summary>
        private class OpenFolderActionManager : ActionManager
        {
            private static Guid OpenFolderActionTypeId = new Guid("{893E1127-852A-4032-977B-3DD51C30B294}");

            public OpenFolderActionManager()
                : base(OpenFolderActionTypeId, DocumentCaptureCore.Properties.Resources.String_OpenFolder)
            {
                // OrderHint -1 sits above the no-action manager's -99.
                this.OrderHint = -1;
            }

            public override bool CanCreateEmptyAction
            {
                get { return true; }
            }

            public override IAction CreateAction(string file)
            {
                return new SimpleOpenFolderAction();
            }

            /// <summary>
            /// targetFolder is chosen once: either given through SetParameter("BaseFolder") or
            /// derived from the first file passed to AddFile.
            /// </summary>
            private class SimpleOpenFolderAction : IAction
            {
                string targetFolder;

                private void OpenFolderWithExplorer()
                {
                    // Starting a quoted folder path asks the shell to open that folder; the using
                    // block only disposes the returned Process object, which is allowed to be
                    // null.
                    using (System.Diagnostics.Process.Start("\"" + targetFolder + "\""))
                    {
                    }
                }

                #region IAction メンバ

                /// <summary>
                /// Only the first call with no folder set picks a folder: the file's directory,
                /// replaced by the file's "BaseFolder" property when that directory exists. Any
                /// exception from GetProperty or the cast is swallowed, so the file's directory
                /// stays in use.
                /// </summary>
                public void AddFile(IFileInfo fileInfo)
                {
                    System.Diagnostics.Debug.WriteLine("Add File");
                    System.Diagnostics.Debug.WriteLine(fileInfo.FileName);

                    if (!string.IsNullOrEmpty(targetFolder))
                    {
                        // do not anything.
                    }
                    else
                    {
                        // default value
                        targetFolder = System.IO.Path.GetDirectoryName(fileInfo.FileName);
                        System.Diagnostics.Debug.WriteLine("A2:" + targetFolder);

                        try
                        {
                            string baseFolder = (string)fileInfo.GetProperty("BaseFolder");
                            if (System.IO.Directory.Exists(baseFolder))
                            {
                                targetFolder = baseFolder;
                                System.Diagnostics.Debug.WriteLine("A3: Base Folder");
                                System.Diagnostics.Debug.WriteLine(targetFolder);
                            }
                        }
                        catch (Exception e)
                        {
                            // do not anything.
                        }
                    }
                }

                public bool Cancel()
                {
                    return true;
                }

                /// <summary>
                /// Completes synchronously and then reports 100 percent, because nothing more needs
                /// to be tracked.
                /// </summary>
                public void DoAction()
                {
                    OpenFolderWithExplorer();
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(100, null));
                    }
                }

                public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

                public Guid TypeId
                {
                    get { return OpenFolderActionTypeId; }
                }

                /// <summary>
                /// All instances report Guid.Empty and ignore writes, so Update saves them under
                /// the same file name, and Save writes nothing anyway.
                /// </summary>
                public Guid Id
                {
                    get
                    {
                        return Guid.Empty;
                    }
                    set
                    {
                        // never mind.
                    }
                }

                public string Name
                {
                    get
                    {
                        return string.Empty;
                    }
                    set
                    {
                        // never mind.
                    }
                }

                public void Save(string fileName)
                {
                }

                /// <summary>
                /// Only a string value for "BaseFolder" is taken; it overrides any folder already
                /// chosen, and later AddFile calls then keep it.
                /// </summary>
                public void SetParameter(string name, object value)
                {
                    if ("BaseFolder" == name)
                    {
                        if (value is string)
                        {
                            targetFolder = (string)value;
                            System.Diagnostics.Debug.WriteLine("SetParameter");
                            System.Diagnostics.Debug.WriteLine(targetFolder);
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Built-in manager for "take no action"; its type Guid is Guid.Empty, so a factory manager
        /// with an empty TypeId would collide with it in the registry.
        /// </summary>
        private class NullActionManager : ActionManager
        {
            private static Guid OpenFolderActionTypeId = Guid.Empty;

            public NullActionManager()
                : base(OpenFolderActionTypeId, DocumentCaptureCore.Properties.Resources.Label_TakeNoAction)
            {
                // -99 puts it below the open-folder manager's -1.
                this.OrderHint = -99;
            }

            public override bool CanCreateEmptyAction
            {
                get { return true; }
            }

            public override IAction CreateAction(string file)
            {
                return new NullAction();
            }

            /// <summary>
            /// Does nothing: files are ignored, Save writes nothing, and DoAction only reports 100
            /// percent.
            /// </summary>
            private class NullAction : IAction
            {
                #region IAction メンバ

                public void AddFile(IFileInfo fileInfo)
                {
                }

                public bool Cancel()
                {
                    return true;
                }

                public void DoAction()
                {
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs(100, null));
                    }
                }

                public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

                /// <summary>
                /// Returns the enclosing field OpenFolderActionTypeId, which in this class is
                /// Guid.Empty.
                /// </summary>
                public Guid TypeId
                {
                    get { return OpenFolderActionTypeId; }
                }

                public Guid Id
                {
                    get
                    {
                        return Guid.Empty;
                    }
                    set
                    {
                        // never mind.
                    }
                }

                public string Name
                {
                    get
                    {
                        return string.Empty;
                    }
                    set
                    {
                        // never mind.
                    }
                }

                public void Save(string fileName)
                {
                    // never  mind.
                }

                public void SetParameter(string name, object value)
                {
                }

                #endregion
            }
        }



        /// <summary>
        /// Yields the registered managers lazily in dictionary enumeration order; callers that need
        /// a display order have OrderHint.
        /// </summary>
        public IEnumerable<ActionManager> Item
        {

            get
            {
                foreach (ActionManager item in actionManagerList.Values)
                {
                    yield return item;
                }
            }
        }
    }
}
