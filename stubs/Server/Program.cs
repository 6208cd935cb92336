// Stand-in for the company's REST server.
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;

namespace WelriVo.Server;

internal static class ServerMain
{
    static void Main(string[] args) => ServerApp.Create(args).Run();
}

public class CustomerContact
{
    public int Id { get; set; }
    public int? KundeId { get; set; }
    public DateTime? Datum { get; set; }
    public DateTime? DatumZeitBis { get; set; }
    public int? VertreterId { get; set; }
    public int? AdressId { get; set; }
    public string? Besuchsgrund { get; set; }
    public double? Longitute { get; set; }
    public double? Latitude { get; set; }
}

public static class ServerApp
{
    public const string Version = "1.4.0";

    public static WebApplication Create(string[] args)
    {
        string? Arg(string n) { var i = Array.IndexOf(args, n); return i >= 0 && i + 1 < args.Length ? args[i + 1] : null; }
        var b = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (Arg("--urls") == null) b.WebHost.UseUrls("http://127.0.0.1:5080");
        b.Logging.SetMinimumLevel(LogLevel.Warning);
        b.Services.ConfigureHttpJsonOptions(o =>
        {
            o.SerializerOptions.PropertyNamingPolicy = null;
            o.SerializerOptions.PropertyNameCaseInsensitive = true;
            o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping;
        });
        var app = b.Build();

        JsonObject? data;
        try { data = JsonNode.Parse(File.ReadAllText(Arg("--data") ?? Path.Combine(AppContext.BaseDirectory, "data.json")))!.AsObject(); }
        catch { data = null; }
        JsonObject D(string k) => data![k]!.AsObject();
        JsonObject? Addr(int id) => data!["Addresses"]!.AsArray().Select(a => a!.AsObject()).FirstOrDefault(a => (int)a["Id"]! == id);
        JsonNode? Out(JsonNode? n)
        {
            if (n is JsonArray a) return new JsonArray(a.Select(Out).ToArray());
            if (n is not JsonObject o) return n?.DeepClone();
            var r = new JsonObject();
            foreach (var (k, v) in o)
                if (k == "AddressId") r["Address"] = Addr((int)v!)?.DeepClone();
                else if (k != "IsDone") r[k] = Out(v);
            return r;
        }

        var users = new Dictionary<string, JsonObject>();
        var contacts = new List<CustomerContact>();
        var gate = new object();
        CustomerContact? Latest(int k) => contacts.Where(c => c.KundeId == k).OrderByDescending(c => c.Datum).ThenByDescending(c => c.Id).FirstOrDefault();

        app.MapGet("v1/Status", () => new { ServerConnectionEstablished = true, DatabaseConnectionEstablished = data != null, Information = Version });

        app.MapPost("v5/Registration", (HttpRequest q) =>
        {
            if (data == null) return Results.StatusCode(503);
            var user = q.Query["User"].ToString();
            if (string.IsNullOrWhiteSpace(user)) return Results.BadRequest();
            var u = D("Users")[user]?.AsObject();
            if (u?["Blocked"]?.GetValue<bool>() == true) return Results.StatusCode(403);
            var o = new JsonObject { ["VertreterId"] = u?["VertreterId"]?.DeepClone(), ["Fremdquelle"] = u?["Fremdquelle"]?.DeepClone() };
            lock (gate) users[user] = o;
            return Results.Json(o);
        });

        var api = app.MapGroup("").AddEndpointFilter(async (c, next) =>
        {
            if (data == null) return Results.StatusCode(503);
            bool ok;
            lock (gate) ok = users.ContainsKey(c.HttpContext.Request.Query["User"].ToString());
            return ok ? await next(c) : Results.Unauthorized();
        });

        api.MapGet("v5/User", (HttpRequest q) => { lock (gate) return users[q.Query["User"].ToString()].DeepClone(); });
        api.MapGet("v5/PhoneList", () => Out(data!["Addresses"]));
        api.MapGet("v5/PhoneList/notes", (int id) =>
            Addr(id) == null ? Results.NotFound() : Results.Json(D("ServerNotes")[id.ToString()]?.GetValue<string>() ?? ""));
        api.MapGet("v4/Discount/search/phoneId", (int phoneId) => Out(D("Discounts")[phoneId.ToString()]) ?? new JsonArray());

        JsonObject? Todo(int id) => data!["TodoItems"]!.AsArray().Select(t => t!.AsObject()).FirstOrDefault(t => (int)t["ActionId"]! == id);
        api.MapGet("v5/TodoList", (bool isDone) =>
        {
            lock (gate) return Out(new JsonArray(data!["TodoItems"]!.AsArray().Where(t => (t!["IsDone"]?.GetValue<bool>() ?? false) == isDone).Select(t => t!.DeepClone()).ToArray()));
        });
        api.MapPut("v5/TodoList", (int id) =>
        {
            lock (gate)
            {
                var t = Todo(id);
                if (t == null) return Results.NotFound();
                t["IsDone"] = true;
                return Results.Ok();
            }
        });

        api.MapGet("v5/VisitList", (int daysBack) =>
        {
            var from = DateTime.Today.AddDays(-daysBack);
            return Out(new JsonArray(data!["VisitLists"]!.AsArray()
                .Where(v => daysBack < 0 || v!["Date"]!.GetValue<DateTime>() >= from).Select(v => v!.DeepClone()).ToArray()));
        });

        api.MapPut("v7/CustomerContact", (CustomerContact c) =>
        {
            lock (gate)
            {
                if (c.Id == 0)
                {
                    c.Id = contacts.Count == 0 ? 1 : contacts.Max(x => x.Id) + 1;
                    if ((c.KundeId ?? 0) == 0 && c.AdressId is int a) c.KundeId = (int?)D("KundeIds")[a.ToString()];
                    c.KundeId ??= 0;
                    c.AdressId ??= 0;
                    contacts.Add(c);
                    return Results.Json(c);
                }
                var s = contacts.FirstOrDefault(x => x.Id == c.Id);
                if (s == null) return Results.NotFound();
                if (c.KundeId is int k && k != 0) s.KundeId = k;
                if (c.AdressId is int ad && ad != 0) s.AdressId = ad;
                s.Datum = c.Datum ?? s.Datum;
                s.DatumZeitBis = c.DatumZeitBis ?? s.DatumZeitBis;
                s.VertreterId = c.VertreterId ?? s.VertreterId;
                s.Besuchsgrund = c.Besuchsgrund ?? s.Besuchsgrund;
                s.Longitute = c.Longitute ?? s.Longitute;
                s.Latitude = c.Latitude ?? s.Latitude;
                return Results.Json(s);
            }
        });
        api.MapGet("v7/CustomerContact", (int kundeId) =>
        {
            lock (gate) return Latest(kundeId) is { } c ? Results.Json(c) : Results.NotFound();
        });
        api.MapGet("v7/CustomerContact/list", (int[] kundeId) =>
        {
            lock (gate) return kundeId.Distinct().Select(Latest).OfType<CustomerContact>().ToList();
        });
        api.MapGet("v7/CustomerContact/internal", (int adressId) =>
            D("KundeIds")[adressId.ToString()] is { } k ? Results.Json((int)k) : Results.NotFound());

        return app;
    }
}
