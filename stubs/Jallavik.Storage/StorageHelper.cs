// Stand-in for Jallavik.Storage: asset storage read from the local file system.
using System.IO;

namespace Jallavik.Storage
{
    public static class StorageHelper
    {
        public static bool Exists(string path) => File.Exists(Local(path));

        public static long Length(string path) => new FileInfo(Local(path)).Length;

        public static Stream DownloadStream(string path) => File.OpenRead(Local(path));

        private static string Local(string path) => path.Replace('\\', Path.DirectorySeparatorChar);
    }
}
