/*
 * Builds HTTP clients and API addresses for the app's REST calls and checks whether the server
 * answers. The base address comes from the WELRIVO_API_URL environment variable, otherwise from a
 * local default.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace WelriVo
{
    public class ServerConnectionStatus
    {
        public bool ServerConnectionEstablished { get; set; }
        public bool DatabaseConnectionEstablished { get; set; }
        public string Information { get; set; }
        public long ExecutionTime { get; set; }
    }

    public static class RestServiceHelper
    {
        public const string API_URL_SETTING = "WELRIVO_API_URL";
        public const string DEFAULT_API_URL = "http://127.0.0.1:5080/";

        public static HttpClient CreateHttpClient()
        {
            // A new client on each call; callers here dispose it with using.
            return new HttpClient();
        }

        public static Uri CreateApiUri(string relativeUri)
        {
            var baseUrl = Environment.GetEnvironmentVariable(API_URL_SETTING);
            if (string.IsNullOrWhiteSpace(baseUrl))
                baseUrl = DEFAULT_API_URL;
            return new Uri(new Uri(baseUrl.TrimEnd('/') + "/"), relativeUri);
        }

        // Null when the server cannot be reached; ExecutionTime is the round trip in ms.
        public static async Task<ServerConnectionStatus> CheckServerConnection(double timeout = Constants.DEFAULT_CLIENT_TIMEOUT)
        {
            try
            {
                using (var client = CreateHttpClient())
                {
                    client.Timeout = TimeSpan.FromMilliseconds(timeout);
                    var stopwatch = Stopwatch.StartNew();
                    var response = await client.GetAsync(CreateApiUri("v1/Status"));
                    if (response.IsSuccessStatusCode)
                    {
                        var status = JsonConvert.DeserializeObject<ServerConnectionStatus>(await response.Content.ReadAsStringAsync());
                        // Replaces any ExecutionTime the server sent with the measured time, which
                        // also covers reading and parsing the body.
                        status.ExecutionTime = stopwatch.ElapsedMilliseconds;
                        return status;
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
