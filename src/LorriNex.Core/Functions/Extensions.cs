using System;
using System.IO;
using System.Threading.Tasks;

namespace LorriNex.Core.Functions
{
    public static class Extensions
    {
        /// <summary>
        /// The full path with no trailing separator, so a folder reads the same from
        /// FileInfo.DirectoryName as from a folder dialog.
        /// </summary>
        public static string NormaliseDirectoryInfo(this string directory)
        {
            var fullPath = Path.GetFullPath(directory);
            return fullPath == Path.GetPathRoot(fullPath)
                ? fullPath
                : fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        public static string RemoveDirectoryInfo(this string file)
        {
            return Path.GetFileName(file);
        }

        /// <summary>
        /// The path itself when nothing stands there, else the first free "name (n).ext" beside it.
        /// </summary>
        public static string GetAvailableFileName(this string file)
        {
            var candidate = file;
            for (var number = 1; File.Exists(candidate); number++)
                candidate = Path.Combine(Path.GetDirectoryName(file) ?? "",
                    $"{Path.GetFileNameWithoutExtension(file)} ({number}){Path.GetExtension(file)}");
            return candidate;
        }

        public static async Task<T> TimeoutAfter<T>(this Task<T> task, TimeSpan timeout)
        {
            if (await Task.WhenAny(task, Task.Delay(timeout)) != task) throw new TimeoutException();
            return await task;
        }
    }
}
