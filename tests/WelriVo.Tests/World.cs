using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using WelriVo.Device;
using WelriVo.Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelriVo.Tests;

// The server's stand-in on a free loopback port and a fresh stand-in phone with its own data folder.
// By default the user has already granted the permissions and the overlay, as after a visit to Settings.
public sealed class World : IDisposable
{
    readonly WebApplication server;
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "welrivo-test-" + Guid.NewGuid().ToString("N"));
    public readonly Handset Phone;
    public readonly ConcurrentDictionary<string, int> Requests = new();

    public World(Action<JObject> edit = null, bool granted = true, Action<JObject> editServer = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
        listener.Stop();
        Environment.SetEnvironmentVariable("WELRIVO_API_URL", url);
        var data = Path.Combine(AppContext.BaseDirectory, "data.json");
        if (editServer != null)
        {
            var serverData = JObject.Parse(File.ReadAllText(data));
            editServer(serverData);
            File.WriteAllText(data = dataDir + ".server.json", serverData.ToString());
        }
        server = ServerApp.Create(new[] { "--urls", url, "--data", data });
        server.Use(async (context, next) => { Requests.AddOrUpdate(context.Request.Path, 1, (_, n) => n + 1); await next(); });
        server.StartAsync().GetAwaiter().GetResult();
        Phone = Handset.Start(dataDir: dataDir, edit: data =>
        {
            if (granted)
            {
                data["permissions"]["granted"] = data["permissions"]["userGrants"];
                data["canDrawOverlays"] = true;
            }
            edit?.Invoke(data);
        });
    }

    // Runs the commands one after another and returns what the last one printed.
    public string Run(params string[] commands)
    {
        string screen = null;
        foreach (var command in commands)
            screen = Phone.Run(command);
        return screen;
    }

    // Opening the registration registers the phone's own number and syncs the phone list.
    public World Registered()
    {
        Assert.Contains("VertreterId:\t\t\t\t\t\t7", Run("nav registration"));
        return this;
    }

    public void StopServer() => server.StopAsync().GetAwaiter().GetResult();

    public void Dispose()
    {
        Phone.Dispose();
        server.StopAsync().GetAwaiter().GetResult();
        if (Directory.Exists(dataDir))
            Directory.Delete(dataDir, true);
        File.Delete(dataDir + ".server.json");
    }
}
