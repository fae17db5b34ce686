/*
 * Singleton that reads user groups through DocumentCaptureServiceManager and raises
 * UserGroupChanged when FireChange is called.
 */
namespace DcpServer
{
    using System;

    public class UserGroupService
    {
        private static UserGroupService instance = new UserGroupService();

        private UserGroupService()
        { 
        }

        public static UserGroupService Instance
        {
            get
            {
                return instance;
            }
        }

        public static int GetGroupCount()
        {
            return DocumentCaptureServiceManager.Instance.UserGroupManager.Count;
        }

        public static ScannerUserGroup GetGroup(int i)
        { 
            return DocumentCaptureServiceManager.Instance.UserGroupManager.GetGroup(i);
        }

        public event EventHandler UserGroupChanged;

        internal void FireChange(Guid changedGroupId)
        {
            try
            {
                if (this.UserGroupChanged != null)
                {
                    // The changed group's Guid is boxed and passed as the sender, not in the event
                    // arguments. An exception from any handler is swallowed, and it stops the
                    // remaining handlers from running.
                    this.UserGroupChanged(changedGroupId, EventArgs.Empty);
                }
            }
            catch
            {
                // Fire event fail.
            }
        }
    }
}
