/*
 * The error numbers the services put into their faults: ScanErrorCode and DcpsError as the
 * ErrorType of a DcpsServiceError (the same numbers as DcpErrorType), DcpsErrorNo as the detail of
 * the FaultException<int> that scanner validation throws, and ReasonCodeTypeConstants.Error for a
 * refusal with no more particular reason.
 */
namespace DcpServer
{
    /// <summary>
    /// Reasons a job request is refused.
    /// </summary>
    public enum ScanErrorCode
    {
        /// <summary>The scanner is in use.</summary>
        ResourceInUse = DcpErrorType.ScannerInUse,

        /// <summary>The job id is not valid.</summary>
        InvalidInputData = DcpErrorType.InvalidJobId,

        /// <summary>The job count limit is reached.</summary>
        ExceedLimitation = DcpErrorType.JobLimit
    }

    /// <summary>
    /// Reasons a destination request is refused.
    /// </summary>
    public enum DcpsError
    {
        /// <summary>The scanner is in use.</summary>
        ScannerInUse = DcpErrorType.ScannerInUse
    }

    /// <summary>
    /// Numbers of the scanner validation faults.
    /// </summary>
    public enum DcpsErrorNo
    {
        /// <summary>A required scanner field is not given.</summary>
        ScannerNameNotDefined = 1
    }

    /// <summary>
    /// Reason codes with no more particular meaning.
    /// </summary>
    public static class ReasonCodeTypeConstants
    {
        /// <summary>A general error.</summary>
        public const int Error = DcpErrorType.Unknown;
    }
}
