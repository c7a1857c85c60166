using System.IO;
using System.IO.Compression;

namespace SharedClasses.Utils
{
    public static class ZipHandler
    {
        /// <summary>
        /// Extracts a zip held in memory (e.g. logs received from a backpack) into targetDirectory, replacing files of
        /// the same name.
        /// </summary>
        /// <returns>Number of files written.</returns>
        public static int Unzip(byte[] zipBytes, string targetDirectory)
        {
            using (MemoryStream stream = new MemoryStream(zipBytes))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                return Extract(archive, targetDirectory, true);
            }
        }

        /// <summary>
        /// Extracts the zip file folder\fileName into extractPath. Throws if the zip cannot be read, or, without
        /// overwrite, if a file already exists.
        /// </summary>
        public static void Unzip(string folder, string fileName, string extractPath, bool overwrite)
        {
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(folder, fileName)))
            {
                Extract(archive, extractPath, overwrite);
            }
        }

        private static int Extract(ZipArchive archive, string targetDirectory, bool overwrite)
        {
            string root = Path.GetFullPath(targetDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);

            int count = 0;
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                string path = Path.GetFullPath(Path.Combine(root, entry.FullName));

                // Entries ending in a separator are folders.
                if (string.IsNullOrEmpty(entry.Name))
                {
                    Directory.CreateDirectory(path);
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(path));
                entry.ExtractToFile(path, overwrite);
                count++;
            }
            return count;
        }
    }
}
