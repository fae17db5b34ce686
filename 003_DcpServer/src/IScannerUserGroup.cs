using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace DcpServer
{
    /// <summary>
    /// The information about a group of users.
    /// </summary>
    public interface IScannerUserGroup
    {
        /// <summary>The member count.</summary>
        [DataMember]
        int Count { get; }
        /// <summary>Add an user to the group.</summary>
        /// <param name="user">User to add.</param>
        [OperationContract]
        void Add(IScannerUser user);

        /// <summary>Remove an user from the group.</summary>
        /// <param name="user">User to be removetd.</param>
        [OperationContract]
        void Remove(IScannerUser user);

        /// <summary>Gets the name of the group.</summary>
        [DataMember]
        String Name { get; set; }
    }

}
