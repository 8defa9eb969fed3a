using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace LorriNex.Core.Functions
{
    /// <summary>
    /// Appends one dated line a message to log.txt beside the configs.
    /// </summary>
    public static class Logger
    {
        private static readonly object FileLock = new object();

        public static Task LogMessage(Exception exception, Assembly assembly, string code)
        {
            return Append($"{exception.GetType().Name}: {exception.Message}", assembly, code);
        }

        public static Task LogMessage(string message, Assembly assembly)
        {
            return Append(message, assembly, null);
        }

        private static Task Append(string message, Assembly assembly, string code)
        {
            var name = assembly.GetName();
            lock (FileLock)
            {
                Directory.CreateDirectory(ConfigManager.ConfigFolder);
                File.AppendAllText(Path.Combine(ConfigManager.ConfigFolder, "log.txt"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {name.Name} {name.Version} {code} {message}{Environment.NewLine}");
            }

            return Task.CompletedTask;
        }
    }
}
