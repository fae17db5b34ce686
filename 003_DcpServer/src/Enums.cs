using System;
using System.Runtime.Serialization;

namespace DcpServer
{
    /// <summary>
    /// Enum represents the separating type of job.
    /// </summary>
    [DataContract]
    public enum ScheduleType
    {
        /// <summary>Invalid job executing conditon.</summary>             
        [EnumMember]None = 0x00,

        /// <summary>Supported button event.</summary>
        [EnumMember]OnEvent = 0x01,

        /// <summary>Periodically executting at minute.</summary>
        [EnumMember]Minute = 0x02,

        /// <summary>Periodically executting at hour.</summary>
        [EnumMember]Hourly = 0x04,

        /// <summary>Periodically executting at day.</summary>
        [EnumMember]Daily = 0x08,

        /// <summary>Periodically executting at week.</summary>
        [EnumMember]Weekly = 0x10,

        /// <summary>Periodically executting at Month.</summary>
        [EnumMember]Monthly = 0x20
    }


    /// <summary>
    /// Enum represents the page separating type.
    /// </summary>
    [DataContract]
    public enum JobSeparationType
    {
        /// <summary>Fixed page </summary>
        [EnumMember]FixedPage = 0,
        
        /// <summary>Blank page</summary>
        [EnumMember]BlankPage = 1,
        
        /// <summary>Barcode</summary>
        [EnumMember]Barcode = 2,

        /// <summary>OCR</summary>
        [EnumMember]OCR = 3
    }

    /// <summary>
    /// Enum represents the job event qualify.
    /// </summary>
    public enum JobEventQualifies
    {
        /// <summary> job start success</summary>  
        StartSuccess = 0x8001,

        /// <summary> job start error</summary> 
        StartError = 0x8002,

        /// <summary> job end error</summary> 
        EndError = 0x8003,

        /// <summary> job end success</summary> 
        EndSuccess = 0x8004
    }
}
