using System.Net.Http.Json;
using System.Threading.Tasks;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;

namespace LorriNex.Core.Signing.Functions
{
    public static class SigningFunctions
    {
        /// <summary>
        /// Asks the account service for the account's signing type and settings, keeps both in
        /// bulkSignerConfig, saves it and gives the type.
        /// </summary>
        public static async Task<SigningType> GetSignatureSettings(LorriNexConfig lorriNexConfig, BulkSignerConfig bulkSignerConfig)
        {
            using var client = AccountClient.Connect(lorriNexConfig);
            var settings = await client.GetFromJsonAsync<SigningSettingsResponse>("account/signing-settings");
            bulkSignerConfig.SigningType = settings.SigningType;
            bulkSignerConfig.SettingsList = settings.SettingsList;
            await ConfigManager.UpdateConfig(bulkSignerConfig);
            return settings.SigningType;
        }
    }
}
