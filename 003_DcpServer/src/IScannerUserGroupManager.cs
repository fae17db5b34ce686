/*
 * WCF contract for scanner user groups: clients reach each group by index below GetGroupCount,
 * then create, save or remove it.
 */
using System;
using System.ServiceModel;

namespace DcpServer
{
    /// <summary>
    /// DcpServer's group management interface
    /// </summary>
    [ServiceContract]
    public interface IScannerUserGroupManager
    {
        [OperationContract]
        ScannerUserGroup GetGroupSettings(int index);

        [OperationContract]
        void SaveGroupSettings(ScannerUserGroup groupSettings);

        [OperationContract]
        int GetGroupCount();

        /// <summary>
        /// Removal goes by group Guid, not by the index that GetGroupSettings takes.
        /// </summary>
        [OperationContract]
        void RemoveGroupSettings(Guid groupId);

        [OperationContract]
        ScannerUserGroup CreateGroupSettings();
    }
}
