/*
 * Declares ElementHandler, the parameterless value type of ReadXml's name-to-setter map, and binds
 * the Windows mpr.dll functions that open and close a network connection.
 */
using System.Xml.Schema;

internal delegate void ElementHandler();
/// <summary>
/// CharSet.Unicode makes the marshaller look for the wide-character entry points and pass strings
/// as UTF-16. Both functions return 0 on success and a Win32 error code otherwise.
/// </summary>
internal static class NetworkApi
    {
        /// <summary>
        /// ネットドライブ接続
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="password"></param>
        /// <param name="userName"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("mpr.dll", EntryPoint = "WNetAddConnection2", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int WNetAddConnection2(ref NetResource resource, string password, string userName, int flags);

        /// <summary>
        /// ネットドライブ切断
        /// </summary>
        /// <param name="name"></param>
        /// <param name="flags"></param>
        /// <param name="force"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int WNetCancelConnection2(string name, int flags, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] bool force);
    }
