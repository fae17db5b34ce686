/*
 * Shared integer status codes: NoError is zero, while the server error FE_SERVER_BUSY is negative.
 */
namespace DcpServer
{
    public static class StatusCodeConstants
    {
        #region WebAPI certain errors

        /// <summary>Indicates the server is occupied by someone now.</summary>
        public const int FE_SERVER_BUSY = -1;    

        #endregion

        /// <summary>Indicates no error.</summary>
        public const int NoError = 0;
    }
  
}
