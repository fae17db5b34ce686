/*
 * Builds the service's temp folder path under the common application data folder on first read,
 * caches it and creates the folder if it is missing. Later reads return the cached path without
 * checking that the folder still exists.
 */
namespace DCPServerService
{
    using System;
    using System.IO;

    public static class SpecialPath
    {
        private static   string dcpsTempDir;

        public static string DcpsTempDir
        {
            get
            {
                if (string.IsNullOrEmpty(dcpsTempDir))
                {
                    string strDcpsTempDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                    strDcpsTempDir = Path.Combine(strDcpsTempDir, @"Mivolix\DCPS\Temp\");
                    dcpsTempDir = strDcpsTempDir;

                    // A failed folder creation is ignored, and the path is returned anyway.
                    try
                    {
                        if (!Directory.Exists(dcpsTempDir))
                        {
                            Directory.CreateDirectory(dcpsTempDir);
                        }
                    }
                    catch
                    {

                    }
                }
                return dcpsTempDir;
            }
        }
    }
}
