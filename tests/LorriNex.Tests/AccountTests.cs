using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using LorriNex.Core.APIModels;
using LorriNex.Core.Enums;
using LorriNex.Core.Functions;
using LorriNex.Core.Models.Configs;
using LorriNex.Core.Signing.Functions;
using LorriNex.Core.UI;
using Xunit;

namespace LorriNex.Tests
{
    public class AccountTests
    {
        private static async Task<LoginResponse> SignIn(string email, string password)
        {
            LoginResponse handed = null;
            var window = new LoginWindow(response =>
            {
                handed = response;
                return Task.CompletedTask;
            });
            window.Show();
            TestSupport.SignIn(window, email, password);
            await TestSupport.WaitFor(() => handed != null || TestSupport.OpenWindow("Error") != null);
            return handed;
        }

        [AvaloniaFact]
        public async Task LicenceNeedsASignInAndTheStandInAccountHoldsNoProduct()
        {
            await using var standIn = await TestSupport.StartStandIn();
            Assert.Equal("LoginRequired", await LicenseUtils.ValidateLicense(new[] { "3", "4" }));

            var response = await SignIn("user@example.test", "secret");
            Assert.Equal("user@example.test", response.Email);
            var config = ConfigManager.GetConfigData(new LorriNexConfig());
            Assert.Equal(response.Token, config.Token);
            Assert.Equal("AccountIncompatible", await LicenseUtils.ValidateLicense(new[] { "3", "4" }));

            config.Token = "expired";
            await ConfigManager.UpdateConfig(config);
            Assert.Equal("LoginRequired", await LicenseUtils.ValidateLicense(new[] { "3", "4" }));
            config.AccountServiceAddress = "http://127.0.0.1:1/";
            await ConfigManager.UpdateConfig(config);
            Assert.Equal("ServiceUnavailable", await LicenseUtils.ValidateLicense(new[] { "3", "4" }));
        }

        [AvaloniaFact]
        public async Task RefusedSignInIsReportedAndSavesNothing()
        {
            await using var standIn = await TestSupport.StartStandIn();
            Assert.Null(await SignIn("user@example.test", ""));
            TestSupport.Click(TestSupport.OpenWindow("Error"), "OK");
            Assert.Null(ConfigManager.GetConfigData(new LorriNexConfig()).Token);
        }

        [AvaloniaFact]
        public async Task SigningSettingsAreStoredFromTheAccount()
        {
            var settingsFile = Path.Combine(TestSupport.NewFolder(), "settings.json");
            File.WriteAllText(settingsFile, "{\"signingType\": \"IndividualPdf\", \"settingsList\": [{\"keyField\": \"CertificateSerial\", \"valueField\": \"0A1B\"}]}");
            await using var standIn = await TestSupport.StartStandIn("--SigningSettings", settingsFile);
            await SignIn("user@example.test", "secret");

            var type = await SigningFunctions.GetSignatureSettings(ConfigManager.GetConfigData(new LorriNexConfig()), new BulkSignerConfig());
            Assert.Equal(SigningType.IndividualPdf, type);
            var saved = ConfigManager.GetConfigData(new BulkSignerConfig());
            Assert.Equal(SigningType.IndividualPdf, saved.SigningType);
            Assert.Equal("0A1B", saved.SettingsList.Single(item => item.KeyField == "CertificateSerial").ValueField);
        }
    }
}
