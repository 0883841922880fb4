/*
 * Posts a support request as JSON to the support endpoint and reports success as a boolean. Each
 * call creates and disposes its own HttpClient.
 */
using System;
using System.Net.Http.Json;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.Services
{
    public class ZalvavikApiServices :IZalvavikApiServices
    {
        public async Task<bool> SendSupportRequestAsync(SupportRequest supportRequest)
        {
            using var httpClient = new HttpClient();
            var apiUrl = quasaBex.App.Shared.Utility.ServerAddress.Apply("https://api.sewingsupport.example/api/v2/accounts/email/support");

            try
            {
                var response = await httpClient.PostAsJsonAsync(apiUrl, supportRequest);

                // A non-success status throws HttpRequestException, which the catch turns into
                // false; other exceptions, such as cancellation, propagate.
                response.EnsureSuccessStatusCode();

                var content = await response.Content.ReadAsStringAsync();

                return true;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine($"Request error: {ex.Message}");
                return false;
            }
        }
    }
}
