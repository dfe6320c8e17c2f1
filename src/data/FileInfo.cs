using System;
using System.IO;

namespace gem2go.data
{
    /// <summary>
    /// The app's file cache (downloaded images): files in the folder the host gives.
    /// </summary>
    public static class FileInfo
    {
        /// <summary>
        /// How NativeFile treats the file: ClearCache removes cache files not written for
        /// 30 days (the name is ignored), InfoOnly only looks at the file, ReadOnly opens it for
        /// reading, ReadWriteCreateNew creates it anew (emptied if it exists) for writing.
        /// </summary>
        public enum StreamMode
        {
            ClearCache, InfoOnly, ReadOnly, ReadWriteCreateNew
        }

        /// <summary>
        /// What NativeFile found: the opened stream (null for ClearCache and InfoOnly; the
        /// caller disposes it), whether the file exists and when it was last written
        /// (DateTime.MinValue when it doesn't exist).
        /// </summary>
        public class NativeFileInfo
        {
            public Stream FileStream { get; set; }
            public bool FileExists { get; set; }
            public DateTime LastWriteTime { get; set; } = DateTime.MinValue;
        }

        /// <summary>
        /// The cache folder; set by the host. Without it the files go to a folder in the
        /// system's temp folder.
        /// </summary>
        public static string BaseFolder { get; set; }

        // ClearCache removes files last written longer ago than this.
        private static readonly TimeSpan MaxAge = TimeSpan.FromDays(30);

        private static string Folder
        {
            get { return string.IsNullOrEmpty(BaseFolder) ? Path.Combine(Path.GetTempPath(), "Gem2Go") : BaseFolder; }
        }

        /// <summary>
        /// Looks at, opens or creates the cache file fileName (a plain file name), or clears old
        /// cache files. ReadOnly throws when the file doesn't exist.
        /// </summary>
        public static NativeFileInfo NativeFile(StreamMode mode, string fileName)
        {
            var info = new NativeFileInfo();
            if (!Directory.Exists(Folder))
                Directory.CreateDirectory(Folder);

            if (mode == StreamMode.ClearCache)
            {
                foreach (string file in Directory.GetFiles(Folder))
                {
                    if (File.GetLastWriteTime(file) < DateTime.Now - MaxAge)
                        File.Delete(file);
                }
                return info;
            }

            string path = Path.Combine(Folder, Path.GetFileName(fileName));
            switch (mode)
            {
                case StreamMode.ReadOnly:
                    info.FileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    break;
                case StreamMode.ReadWriteCreateNew:
                    info.FileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    break;
            }
            info.FileExists = File.Exists(path);
            if (info.FileExists)
                info.LastWriteTime = File.GetLastWriteTime(path);
            return info;
        }
    }
}
