/*
 * Registers this device with the server and keeps the result as a JSON token file in app data; the
 * REST calls here put that token into their query strings. Registration sends user, Android ID and
 * client version and saves the token only after a success status. GetUserAsync and
 * IsRegistrationDoneAsync ask the server whether the stored token is still accepted, and
 * ClearLocalRegistration deletes the file so GetAuthenticationToken returns null again.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Provider;
using Newtonsoft.Json;
using WelriVo.Model;
using Xamarin.Essentials;

namespace WelriVo
{
    public enum RegistrationResult
    {
        Ok,
        Failed
    }

    public static class Registration
    {
        private static string RegistrationFile => Path.Combine(FileSystem.AppDataDirectory, "registration.json");

        // Null when this device is not registered.
        public static AuthenticationToken GetAuthenticationToken()
        {
            if (!File.Exists(RegistrationFile))
                return null;
            // Read from disk on every call with no copy kept in memory, so a new registration or a
            // deletion shows at once.
            return JsonConvert.DeserializeObject<AuthenticationToken>(File.ReadAllText(RegistrationFile));
        }

        // Throws HttpRequestException when the server cannot be reached.
        public static async Task<RegistrationResult> ExecuteRegistrationAsync(string user, double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
        {
            // HwId is the Android ID from secure settings, which ties the registration to this
            // device.
            var token = new AuthenticationToken
            {
                User = user,
                HwId = Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Settings.Secure.AndroidId),
                ClientVersion = Constants.CLIENT_VERSION
            };

            using (var client = RestServiceHelper.CreateHttpClient())
            {
                client.Timeout = TimeSpan.FromMilliseconds(timeout);
                // POST without a body; all data travels in the query string.
                var response = await client.PostAsync(RestServiceHelper.CreateApiUri($"v5/Registration?{token.CreateUriQuery()}"), null);
                // A refused registration writes nothing, so an earlier token file, if any, stays.
                if (!response.IsSuccessStatusCode)
                    return RegistrationResult.Failed;
            }

            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            File.WriteAllText(RegistrationFile, JsonConvert.SerializeObject(token));
            return RegistrationResult.Ok;
        }

        public static async Task<User> GetUserAsync(double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
        {
            try
            {
                var token = GetAuthenticationToken();
                if (token != null)
                {
                    using (var client = RestServiceHelper.CreateHttpClient())
                    {
                        client.Timeout = TimeSpan.FromMilliseconds(timeout);
                        var response = await client.GetAsync(RestServiceHelper.CreateApiUri($"v5/User?{token.CreateUriQuery()}"));
                        if (response.IsSuccessStatusCode)
                        {
                            return JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
                        }
                    }
                }
            }
            catch
            {
            }

            // Null stands for no token, a failed status and any exception alike.
            return null;
        }

        // Registered means a local registration that the server still knows.
        public static async Task<bool> IsRegistrationDoneAsync()
        {
            // Without a token no request is sent; being offline also gives false, because
            // GetUserAsync then returns null.
            return GetAuthenticationToken() != null && await GetUserAsync() != null;
        }

        public static void ClearLocalRegistration()
        {
            File.Delete(RegistrationFile);
        }
    }
}
