/*
 * Static helpers for the service: a lock test through a named mutex, and recursive delete and copy
 * of folders. DeleteDirectory first clears read-only flags through RemoveReadonlyAttribute so the
 * recursive delete can remove those entries, and it swallows every failure. CopyDirectory has no
 * catch, so its errors reach the caller.
 */
using System;
using System.IO;

namespace DcpServer
{
	internal class ServiceUtility
	{
        /// <summary>
        /// Check the scanner is used or not.
        /// </summary>
        /// <param name="scannerId">Check scanner id.</param>
        /// <returns>If scanner is in use True.</returns>
        public static Boolean IsScannerLocked(Guid scannerId)
        {
            // The lock is a named system mutex called scannerLock followed by the scanner Guid; if
            // it can be opened, a holder exists and the scanner counts as locked. OpenExisting
            // throws when no such mutex exists, and that or any other error returns false.
            // Disposing closes only this handle and does not release the holder's ownership.
            try
            {
                String lockName = "scannerLock" + scannerId.ToString();
                using (System.Threading.Mutex mutex = System.Threading.Mutex.OpenExisting(lockName))
                {
                    System.Diagnostics.Debug.WriteLine("Scanner is in USE");
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Delete directory
        /// </summary>
        /// <param name="path">directory to delete.</param>
        public static void DeleteDirectory(String path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    RemoveReadonlyAttribute(dirInfo);
                    
                    Directory.Delete(path, true);
                }
            }
            catch { }
        }


        /// <summary>
        ///  The RemoveReadonlyAttribute method removes all read-only attributes 
        ///  of files and subdirectories contained in the specified directory.
        /// </summary>
        /// <param name="dirInfo">Directory Information</param>
        public static void RemoveReadonlyAttribute(DirectoryInfo dirInfo)
        {
            // Setting Normal also clears other attributes such as Hidden or System. Each directory
            // level catches its own errors, so a failing subfolder does not stop its siblings, but
            // an error while listing or changing files stops the rest of that level.
            try
            {

                //Use "DirectoryInfo" class
                if ((dirInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    dirInfo.Attributes = FileAttributes.Normal;

                FileInfo[] fis = dirInfo.GetFiles();
                foreach (FileInfo fi in fis)
                {
                    if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        fi.Attributes = FileAttributes.Normal;
                }
                DirectoryInfo[] dis = dirInfo.GetDirectories();
                foreach (DirectoryInfo di in dis)
                    RemoveReadonlyAttribute(di);
            }
            catch { }
        }

        /// <summary>
        /// Copy direoctory
        /// </summary>
        /// <param name="sourceDirName">source directory</param>
        /// <param name="destDirName">target directory</param>
        public static void CopyDirectory(string sourceDirName, string destDirName)
        {
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
                // Source attributes are copied only when the target is created here; an existing
                // target keeps its own.
                File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
            }

            // Ending the path with a separator lets the file and folder names be joined by plain
            // concatenation below.
            if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
                destDirName += Path.DirectorySeparatorChar;

            string[] files = Directory.GetFiles(sourceDirName);

            foreach (string file in files)
            {
                // A file of the same name already in the target is overwritten.
                File.Copy(file, destDirName + Path.GetFileName(file), true);
            }

            string[] dirs = Directory.GetDirectories(sourceDirName);
            foreach (string dir in dirs)
            {
                CopyDirectory(dir, destDirName + Path.GetFileName(dir));
            }
        }
    }
}
