/*
 * Exposes scanner user group operations by passing each call unchanged to the manager singleton's
 * UserGroupManager and returning its result, with no checks here. GetGroupCount paired with index
 * lookup lets a client enumerate groups, while the Guid is used only for removal.
 */
namespace DcpServer
{
    public class UserGroupManagerService : IScannerUserGroupManager
    {
        public ScannerUserGroup GetGroupSettings(int index)
        {
            return DocumentCaptureServiceManager.Instance.UserGroupManager.GetGroup(index);
        }

        public int GetGroupCount()
        {
            return DocumentCaptureServiceManager.Instance.UserGroupManager.Count;
        }

        public void RemoveGroupSettings(System.Guid groupId)
        {
            DocumentCaptureServiceManager.Instance.UserGroupManager.Remove(groupId);
        }

        public ScannerUserGroup CreateGroupSettings()
        {
           return DocumentCaptureServiceManager.Instance.UserGroupManager.Create();
        }

        public void SaveGroupSettings(ScannerUserGroup groupSettings)
        {
            DocumentCaptureServiceManager.Instance.UserGroupManager.Save(groupSettings);
        }
    }
}
