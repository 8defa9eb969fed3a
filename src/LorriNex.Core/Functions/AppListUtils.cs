using System.Reflection;
using LorriNex.Core.Models.Configs;

namespace LorriNex.Core.Functions
{
    public static class AppListUtils
    {
        /// <summary>
        /// Records the program in the shared app list, replacing an earlier entry of the same name.
        /// </summary>
        public static void RegisterInstall(Assembly assembly, string name, bool isActive)
        {
            var appList = ConfigManager.GetConfigData(new AppList());
            appList.Apps.RemoveAll(app => app.Name == name);
            appList.Apps.Add(new AppListEntry
            {
                Name = name,
                Path = assembly.Location,
                Version = assembly.GetName().Version?.ToString(),
                IsActive = isActive
            });
            ConfigManager.UpdateConfig(appList);
        }
    }
}
