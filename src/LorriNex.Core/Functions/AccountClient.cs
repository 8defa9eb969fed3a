using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using LorriNex.Core.APIModels;
using LorriNex.Core.Models.Configs;

namespace LorriNex.Core.Functions
{
    /// <summary>
    /// Talks to the LorriNex account service at LorriNexConfig.AccountServiceAddress, as the
    /// account that the config's token signed in.
    /// </summary>
    public static class AccountClient
    {
        public static HttpClient Connect(LorriNexConfig config)
        {
            var client = new HttpClient { BaseAddress = new Uri(config.AccountServiceAddress), Timeout = TimeSpan.FromSeconds(30) };
            if (!string.IsNullOrEmpty(config.Token))
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", config.Token);
            return client;
        }

        /// <summary>
        /// The service's answer, or null when it refuses or can't be reached.
        /// </summary>
        public static async Task<LoginResponse> SignIn(LorriNexConfig config, string email, string password)
        {
            try
            {
                using var client = Connect(config);
                using var response = await client.PostAsJsonAsync("account/login", new { email, password });
                return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<LoginResponse>() : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
