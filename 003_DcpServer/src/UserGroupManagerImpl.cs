/*
 * Keeps an in-memory list of scanner user groups and mirrors it to per-group streams from
 * GroupDataStoreManager as DataContract XML. The constructor loads every stored group id and skips
 * any group that fails to read. Save and Remove change the list and the store together while
 * holding a lock on the list, then raise UserGroupService.Instance.FireChange with the group id.
 * Save replaces the group with the same Id or appends a new one, after rejecting a name already
 * used by a different group. Create only builds a default group, which joins the list on its first
 * Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;
using System.Xml;
using System.ServiceModel;

namespace DcpServer
{
    class UserGroupManagerImpl
    {
        /// <summary>
        /// This list is both the storage and the lock object for Remove, Save and GetGroup(Guid).
        /// GetGroup(int) and Count do not take the lock.
        /// </summary>
        List<ScannerUserGroup> scannerUserGroup = new List<ScannerUserGroup>();
        public UserGroupManagerImpl()
        {
            GroupDataStoreManager groupDataManager = new GroupDataStoreManager();

            foreach (Guid groupId in groupDataManager.GroupIDs)
            {
                // Any exception is swallowed per group, so one unreadable or malformed stream
                // drops only that group and loading continues with the next id.
                try
                {
                    ReadGroupInfo(groupDataManager, groupId);
                }
                catch
                {
                }
            }
        }

        void ReadGroupInfo(GroupDataStoreManager gdm, Guid groupId)
        {
            using (StreamReader sr = gdm.GetReadbleStream(groupId))
            {
                DataContractSerializer ser = new DataContractSerializer(typeof(ScannerUserGroup));
                XmlTextReader tr = new XmlTextReader(sr);
                // Setting XmlResolver to null stops the reader from resolving external entities or
                // DTD references while it parses the stored XML.
                tr.XmlResolver = null;
                // If the stored XML is not a ScannerUserGroup contract, ReadObject throws, and the
                // constructor's catch skips that group.
                scannerUserGroup.Add((ScannerUserGroup)ser.ReadObject(tr));
            }
        }

        internal ScannerUserGroup GetGroup(int index)
        {
            // An out-of-range index returns null instead of throwing. For example, with Count 3,
            // index 3 or -1 yields null.
            if (index >= 0 && index < scannerUserGroup.Count)
            {
                return scannerUserGroup[index];
            }
            return null;
        }

        public int Count
        {
            get { return scannerUserGroup.Count; }
        }

        internal void Remove(Guid groupId)
        {
            lock (scannerUserGroup)
            {
                // Only the first group with a matching Id is removed. An unknown id deletes
                // nothing and fires no change.
                for (int i = 0; i < Count; i++)
                {
                    if (scannerUserGroup[i].Id == groupId)
                    {
                        scannerUserGroup.RemoveAt(i);
                        GroupDataStoreManager gdm = new GroupDataStoreManager();
                        gdm.DeleteStream(groupId);
                        UserGroupService.Instance.FireChange(groupId);
                        break;
                    }
                }
            }
        }

        internal ScannerUserGroup Create()
        {
            // Every created group has the fixed name "Monitoring". Saving a second one without
            // renaming it fails the duplicate-name check in Save.
            return new ScannerUserGroup()
            {
                Name = "Monitoring",
                EmailAddress = String.Empty
            };
        }

        void WriteGroupInfo(GroupDataStoreManager gdm, ScannerUserGroup group)
        {
            using (StreamWriter sr = gdm.GetWritableStream(group.Id))
            {
                DataContractSerializer ser = new DataContractSerializer(typeof(ScannerUserGroup));
                XmlTextWriter tr = new XmlTextWriter(sr);
                ser.WriteObject(tr, group);
            }
        }

        internal void Save(ScannerUserGroup groupSettings)
        {
            lock (scannerUserGroup)
            {
                // Validation runs inside the lock and before any change. A duplicate name throws
                // with the list and the store both unchanged, and no concurrent Save can slip in
                // the same name between the check and the add.
                ValidateUserGroupName(groupSettings);

                for (int i = 0; i < Count; i++)
                {
                    if (scannerUserGroup[i].Id == groupSettings.Id)
                    {
                        // The stored object is replaced as a whole. The early return means
                        // FireChange runs once on this path, still inside the lock.
                        scannerUserGroup[i] = groupSettings;
                        WriteGroupInfo(new GroupDataStoreManager(), groupSettings);
                        UserGroupService.Instance.FireChange(groupSettings.Id);
                        return;
                    }
                }
                // A new Id is appended and written. Its change notice is raised after the lock is
                // released.
                scannerUserGroup.Add(groupSettings);
                WriteGroupInfo(new GroupDataStoreManager(), groupSettings);
            }
            UserGroupService.Instance.FireChange(groupSettings.Id);
        }

        void ValidateUserGroupName(ScannerUserGroup groupSettings)
        {
            foreach (ScannerUserGroup sug in scannerUserGroup)
            {
                // String == compares ordinally and is case-sensitive, so "Scan" and "scan" may
                // coexist. Excluding the same Id lets a group be re-saved under its own name.
                if (sug.Name == groupSettings.Name && groupSettings.Id != sug.Id)
                {
                    // A FaultException reaches a WCF client as a fault with code SameNameItem
                    // rather than as an unexpected server error.
                    throw new FaultException(new FaultReason("Specified user group is already exists. Please sepcify another name."), new FaultCode("SameNameItem"));
                }
            }
        }

        internal ScannerUserGroup GetGroup(Guid groupId)
        {
            lock (scannerUserGroup)
            {
                // This is a linear search by Id. It returns null when no group matches.
                for (int i = 0; i < Count; i++)
                {
                    if (scannerUserGroup[i].Id == groupId)
                    {
                        return scannerUserGroup[i];
                    }
                }
            }
            return null;
        }
    }
}
