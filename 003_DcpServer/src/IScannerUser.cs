using System;
using System.Runtime.Serialization;

namespace DcpServer
{
    /// <summary>
    /// The information about a user of a scanner.
    /// </summary>
    public interface IScannerUser
    {
        /// <summary> The name of user.</summary>
        [DataMember]
        String Name { get; set; }

        /// <summary>The email address of user.</summary>
        [DataMember]
        String EmailAddress { get; set; }

    }
}
