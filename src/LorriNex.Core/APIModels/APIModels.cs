using System.Collections.Generic;
using LorriNex.Core.Enums;

namespace LorriNex.Core.APIModels
{
    /// <summary>
    /// One named value of the account's signing settings.
    /// </summary>
    public class SettingsListItem
    {
        public string KeyField { get; set; }
        public string ValueField { get; set; }
    }

    /// <summary>
    /// The account service's answer to an accepted sign-in.
    /// </summary>
    public class LoginResponse
    {
        public string Email { get; set; }
        public string Token { get; set; }
    }

    /// <summary>
    /// The account's signing type and the settings that go with it.
    /// </summary>
    public class SigningSettingsResponse
    {
        public SigningType SigningType { get; set; }
        public List<SettingsListItem> SettingsList { get; set; } = new List<SettingsListItem>();
    }
}
