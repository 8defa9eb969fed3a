using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace LorriNex.Core.Functions
{
    /// <summary>
    /// Keeps each config type as a JSON file named after it in the user's LorriNex folder.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true };

        public static string ConfigFolder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "LorriNex");

        private static string ConfigFile<T>() => Path.Combine(ConfigFolder, typeof(T).Name + ".json");

        /// <summary>
        /// The saved config, or defaultValue when none is saved.
        /// </summary>
        public static T GetConfigData<T>(T defaultValue)
        {
            var file = ConfigFile<T>();
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file), Options) : defaultValue;
        }

        public static Task UpdateConfig<T>(T config)
        {
            Directory.CreateDirectory(ConfigFolder);
            File.WriteAllText(ConfigFile<T>(), JsonSerializer.Serialize(config, Options));
            return Task.CompletedTask;
        }
    }
}
