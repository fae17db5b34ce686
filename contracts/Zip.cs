/*
 * Zip archives of whole folders, used by the service's backup and restore. ZipDirectory names the
 * folder whose files Save writes, with paths relative to that folder; Unzip writes them back below
 * a destination folder.
 */
namespace Mivolix.IO
{
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;

    public class ZipHelper
    {
        private readonly List<string> directories = new List<string>();

        public void ZipDirectory(string directory)
        {
            directories.Add(directory);
        }

        public void Save(string zipFile)
        {
            using (FileStream stream = new FileStream(zipFile, FileMode.Create))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                foreach (string directory in directories)
                {
                    string root = Path.GetFullPath(directory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                    {
                        string entryName = file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                        archive.CreateEntryFromFile(file, entryName);
                    }
                }
            }
        }
    }

    public class ZipReader
    {
        public void Unzip(string zipFile, string destDir)
        {
            ZipFile.ExtractToDirectory(zipFile, destDir);
        }
    }
}
