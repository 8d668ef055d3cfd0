/*
 * Sends JSON requests to the service at apiurl and returns the HTTP status with the raw body. A
 * failed or timed-out request becomes status 990 instead of an exception. Get, Post and Delete go
 * through TokenRequest, which adds the bearer token and loads it from storage when none is held.
 * AttachRequest sends with no token. The HttpClient and the token are static, so every instance
 * shares them.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Sysanix.Models;

namespace Sysanix.SysanixAPI
{
    /// <summary>
    /// status holds the HTTP code, or 990 for a request that failed or timed out; in that case json
    /// stays null.
    /// </summary>
    public class SwaggerModel
    {
        public int status { get; set; }
        public string json { get; set; }
    }

    public class SwaggerService
    {
        private static HttpClient client = new HttpClient();
        private static string token;
        /// <summary>
        /// The base is joined to the request name with no slash added, so it must end in one: a
        /// base ending in 'api/' with the name 'login' gives '…/api/login'.
        /// </summary>
        private string apiurl = Environment.GetEnvironmentVariable("SYSANIX_API_URL") ?? "https://service.example/api/";

        /// <summary>
        /// A timeout of 0 sets no limit of its own, which leaves only the HttpClient's default
        /// timeout.
        /// </summary>
        public Task<SwaggerModel> GetRequest(string name, string param, int timeout = 0)
        {
            return TokenRequest(HttpMethod.Get, name, param, null, timeout);
        }

        public Task<SwaggerModel> PostRequest(string name, string param, object body, int timeout = 0)
        {
            return TokenRequest(HttpMethod.Post, name, param, body, timeout);
        }

        public Task<SwaggerModel> DeleteRequest(string name, string id)
        {
            return TokenRequest(HttpMethod.Delete, name, id, null, 0);
        }

        // no token: sign-up, lost and reset password
        public Task<SwaggerModel> AttachRequest(string name, object body)
        {
            return Send(HttpMethod.Post, name, "", body, 0, null);
        }

        // keeps the token and the login where App reads them
        public async Task<SwaggerModel> LoginRequest(LoginObject login)
        {
            SwaggerModel api = await Send(HttpMethod.Post, "login", "", login, 0, null);
            // A failed login returns early and leaves the held token and the stored login as they
            // were.
            if (api.status != 200) { return api; }
            token = JsonConvert.DeserializeObject<SysanixKeys>(api.json).token;
            string logindata = JsonConvert.SerializeObject(login);
            if (UsePreferences())
            {
                Preferences.Set("sysanix_token", token);
                Preferences.Set("sysanix_login", logindata);
            }
            else
            {
                await SecureStorage.SetAsync("sysanix_token", token);
                await SecureStorage.SetAsync("sysanix_login", logindata);
            }
            return api;
        }

        // a 401 while logged in tries a relogin and repeats the request once
        private async Task<SwaggerModel> TokenRequest(HttpMethod method, string name, string param, object body, int timeout)
        {
            // If storage holds no token either, Send leaves out the Authorization header.
            if (string.IsNullOrEmpty(token))
            {
                token = UsePreferences() ? Preferences.Get("sysanix_token", null) : await SecureStorage.GetAsync("sysanix_token");
            }
            SwaggerModel api = await Send(method, name, param, body, timeout, token);
            // The retry reads the static token again, so it uses whatever token the relogin left
            // there. At most one retry is made.
            if (api.status == 401 && App._loggedin && await App.Current.Relogin())
            {
                api = await Send(method, name, param, body, timeout, token);
            }
            // Callers never see 401 from these methods: an unauthorized answer that no relogin
            // cured comes back as 403.
            if (api.status == 401) { api.status = 403; }
            return api;
        }

        private async Task<SwaggerModel> Send(HttpMethod method, string name, string param, object body, int timeout, string bearer)
        {
            string address = apiurl + name;
            // For example, name 'user' and param '42' give apiurl + 'user/42'; an empty param adds
            // nothing.
            if (!string.IsNullOrEmpty(param)) { address += "/" + param; }
            HttpRequestMessage request = new HttpRequestMessage(method, address);
            if (!string.IsNullOrEmpty(bearer)) { request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer); }
            if (body != null) { request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"); }
            // With a timeout of 5, the token cancels after five seconds, and the catch below turns
            // that into status 990.
            CancellationTokenSource cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            try
            {
                HttpResponseMessage response = await client.SendAsync(request, cancel.Token);
                // SendAsync does not throw for error statuses, so a 404 or 500 still comes back
                // with its body.
                string json = await response.Content.ReadAsStringAsync();
                Console.WriteLine("SwaggerService " + method + " " + name + ": " + (int)response.StatusCode);
                return new SwaggerModel { status = (int)response.StatusCode, json = json };
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                Console.WriteLine("SwaggerService " + method + " " + name + ": " + e.Message);
                return new SwaggerModel { status = 990 };
            }
        }

        // the ios simulator keeps its data in preferences, all others in secure storage
        private bool UsePreferences()
        {
            return (DeviceInfo.DeviceType == DeviceType.Virtual) && (DeviceInfo.Platform == DevicePlatform.iOS);
        }
    }
}
