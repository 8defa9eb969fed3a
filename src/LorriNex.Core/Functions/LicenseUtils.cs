using System;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using LorriNex.Core.Models.Configs;

namespace LorriNex.Core.Functions
{
    public static class LicenseUtils
    {
        /// <summary>
        /// "LoginRequired" when nobody is signed in or the service no longer takes the token,
        /// "AllowUsage" when the account holds one of productIds, "AccountIncompatible" when it
        /// holds none, "ServiceUnavailable" when the service can't be reached.
        /// </summary>
        public static async Task<string> ValidateLicense(string[] productIds)
        {
            var config = ConfigManager.GetConfigData(new LorriNexConfig());
            if (string.IsNullOrEmpty(config.Token)) return "LoginRequired";
            try
            {
                using var client = AccountClient.Connect(config);
                using var response = await client.GetAsync("account/products");
                if (response.StatusCode == HttpStatusCode.Unauthorized) return "LoginRequired";
                var products = await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<string[]>();
                return products.Intersect(productIds).Any() ? "AllowUsage" : "AccountIncompatible";
            }
            catch (Exception)
            {
                return "ServiceUnavailable";
            }
        }
    }
}
