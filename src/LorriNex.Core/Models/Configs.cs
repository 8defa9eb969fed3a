using System.Collections.Generic;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;

namespace LorriNex.Core.Models.Configs
{
    /// <summary>
    /// BulkSigner's settings: input folder to output folder, and how documents are signed.
    /// </summary>
    public class BulkSignerConfig
    {
        public Dictionary<string, string> Locations { get; set; } = new Dictionary<string, string>();
        public SigningType SigningType { get; set; }
        public List<SettingsListItem> SettingsList { get; set; } = new List<SettingsListItem>();
        public bool CertifyDocuments { get; set; }
    }

    /// <summary>
    /// The account settings shared by LorriNex programs: the services' addresses and who is signed in.
    /// </summary>
    public class LorriNexConfig
    {
        public SettingsInformation SettingsInformation { get; set; } = new SettingsInformation();
        public string AccountServiceAddress { get; set; }
        public string SigningServiceAddress { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
    }

    public class SettingsInformation
    {
        /// <summary>
        /// A culture name such as "en-GB"; unset, the system's culture stays.
        /// </summary>
        public string Language { get; set; }
    }

    /// <summary>
    /// The LorriNex programs installed for this user.
    /// </summary>
    public class AppList
    {
        public List<AppListEntry> Apps { get; set; } = new List<AppListEntry>();
    }

    public class AppListEntry
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Version { get; set; }
        public bool IsActive { get; set; }
    }
}
