// Stand-in for the Android system under Mono.Android: the phone's state, the main looper, resources, layout inflation, content providers, permissions and calls.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    internal sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<(Action Run, bool Busy)> q = new();
        readonly Thread thread;
        int pending;
        internal long LastBusy = Environment.TickCount64;
        internal Looper(CultureInfo culture)
        {
            thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
                foreach (var (a, busy) in q.GetConsumingEnumerable())
                {
                    if (q.IsAddingCompleted) continue;
                    try { a(); } catch (Exception e) { Droid.Crash(e); }
                    if (busy) Touch();
                    Interlocked.Decrement(ref pending);
                }
            }) { IsBackground = true, Name = "main" };
            thread.Start();
        }
        internal void Touch() => LastBusy = Environment.TickCount64;
        internal bool Idle => Volatile.Read(ref pending) == 0;
        internal bool OnThread => Thread.CurrentThread == thread;
        public override void Post(SendOrPostCallback d, object state)
        {
            if (!OnThread) HttpWatch.Posted();
            Enqueue(() => d(state));
        }
        // busy: false for a view's own Post (a blinking arrow), which the device does not wait to end.
        internal bool Enqueue(Action a, bool busy = true)
        {
            Interlocked.Increment(ref pending);
            try { q.Add((a, busy)); return true; } catch (InvalidOperationException) { Interlocked.Decrement(ref pending); return false; }
        }
        public override void Send(SendOrPostCallback d, object state) { if (OnThread) d(state); else Invoke(() => d(state), Timeout.Infinite); }
        public override SynchronizationContext CreateCopy() => this;
        internal bool Invoke(Action a, int ms)
        {
            using var done = new ManualResetEventSlim();
            Exception err = null;
            Enqueue(() => { try { a(); } catch (Exception e) { err = e; } finally { done.Set(); } });
            if (!done.Wait(ms)) return false;
            if (err != null) ExceptionDispatchInfo.Throw(err);
            return true;
        }
        internal void Stop() => q.CompleteAdding();
    }

    // Watches the app's HTTP calls through the runtime's "System.Net.Http" event source, whose events come on the calling thread.
    // A response counts until the app's await resumes: its body is read first on pool threads, which then post to the main thread.
    internal sealed class HttpWatch : System.Diagnostics.Tracing.EventListener
    {
        static int inFlight, unposted;
        static long lastStop;
        static readonly HttpWatch instance = new();
        static HttpWatch()
        {
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (_, e) => Droid.Crash(e.Exception.InnerException ?? e.Exception, "# lost exception");
        }
        internal static void Reset() { inFlight = 0; unposted = 0; }
        internal static void Posted() => Down(ref unposted);
        internal static bool Settled => inFlight == 0 && (unposted == 0 || Environment.TickCount64 - lastStop > 5000);
        static void Down(ref int n) { int v; while ((v = n) > 0 && Interlocked.CompareExchange(ref n, v - 1, v) != v) { } }
        protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
        {
            if (source.Name == "System.Net.Http") EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
        }
        protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart") Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop")
            {
                lastStop = Environment.TickCount64;
                Interlocked.Increment(ref unposted);
                Down(ref inFlight);
            }
        }
    }

    internal sealed class MenuItem(int id, string title, bool visible) : Java.Lang.Object, IMenuItem
    {
        internal readonly string Title = title;
        public int ItemId => id;
        public bool IsVisible { get; private set; } = visible;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
    }

    internal sealed class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new();
        public IMenuItem FindItem(int id) => Items.Find(i => i.ItemId == id);
    }

    internal sealed class Attrs(XElement e) : Java.Lang.Object, IAttributeSet
    {
        public string GetAttributeValue(string ns, string name) => (string)e.Attribute(XName.Get(name, ns ?? ""));
    }

    internal sealed class Cursor(string[] cols, List<object[]> rows) : Java.Lang.Object, ICursor
    {
        int i = -1;
        public bool MoveToFirst() { i = 0; return rows.Count > 0; }
        public bool MoveToNext() => ++i < rows.Count;
        public int GetColumnIndex(string columnName) => Array.IndexOf(cols, columnName);
        /// <summary>
        /// A null column comes back as an empty string here, since Convert.ToString turns null into
        /// ""; Android's Cursor.getString returns null for it.
        /// </summary>
        public string GetString(int c) => Convert.ToString(rows[i][c], CultureInfo.InvariantCulture);
        public long GetLong(int c) => Convert.ToInt64(rows[i][c] ?? 0L, CultureInfo.InvariantCulture);
        public int GetInt(int c) => (int)GetLong(c);
        public void Close() { }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new();
        public void AddView(View view, ViewGroup.LayoutParams p)
        {
            if (p is WindowManagerLayoutParams w && w.Type == WindowManagerTypes.ApplicationOverlay && !Droid.Overlays)
            {
                Droid.Print("# window refused: the app may not draw over other apps");
                // Android throws WindowManager.BadTokenException here; this stub throws an
                // InvalidOperationException that only names it in the message.
                throw new InvalidOperationException("WindowManager$BadTokenException: permission denied for window type 2038");
            }
            // Android throws IllegalStateException for a view added twice; here it is an
            // InvalidOperationException.
            if (Droid.Windows.Contains(view)) throw new InvalidOperationException("View has already been added to the window manager");
            view.LayoutParameters = p;
            Droid.Windows.Add(view);
            view.Attached(true);
        }
        public void RemoveView(View view)
        {
            // Android throws Java's IllegalArgumentException; here it is System.ArgumentException.
            if (!Droid.Windows.Remove(view)) throw new ArgumentException("View not attached to window manager");
            view.Attached(false);
        }
    }

    internal static class Droid
    {
        internal const string P = "android.permission.", Maps = "com.google.android.apps.maps",
            ContactsUri = "content://com.android.contacts/contacts", PhonesUri = "content://com.android.contacts/data/phones", CallsUri = "content://call_log/calls";
        const string Ns = "http://schemas.android.com/apk/res/android", Auto = "http://schemas.android.com/apk/res-auto";
        static readonly string[] Normal = { "INTERNET", "RECEIVE_BOOT_COMPLETED", "DISABLE_KEYGUARD", "VIBRATE", "ACCESS_NETWORK_STATE" };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        internal static JObject Data;
        internal static string DataDir, ResDir, Package;
        internal static Type R;
        internal static Assembly App;
        internal static Looper Ui;
        internal static readonly ConcurrentQueue<string> Out = new();
        internal static readonly List<Activity> Stack = new();
        internal static readonly List<Dialog> Dialogs = new();
        internal static readonly List<View> Windows = new();
        internal static readonly List<PhoneStateListener> Listeners = new();
        internal static readonly List<(Type Type, string[] Actions)> Receivers = new();
        internal static readonly List<Com.Google.Android.Gms.Vision.CameraSource> Cameras = new();
        internal static PopupMenu Popup;
        internal static HashSet<string> Granted, Refused, Grants;
        internal static bool Overlays;
        internal static CallState Call;
        internal static string CallNumber, LastRequest;
        internal static int Repeats;
        internal static readonly ContentResolver Resolver = new();
        internal static readonly PackageManager Pm = new();
        internal static readonly Android.Content.Res.Resources Res = new();
        static readonly WindowManager Wm = new();
        static readonly TelephonyManager Tm = new();
        static readonly Android.Telecom.TelecomManager Telecom = new();
        static readonly Dictionary<string, XElement> xml = new();
        static readonly Dictionary<string, Type> types = new();
        static Dictionary<string, string> strings;

        internal static Activity Top => Stack.LastOrDefault();
        internal static void Print(string line) => Out.Enqueue(line);
        internal static void Post(Action a) => Ui.Post(_ => a(), null);
        internal static string Text(string key) => (string)Data[key];

        internal static void Crash(Exception e, string what = "! crash")
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            var at = e.StackTrace?.Split('\n').Select(l => l.Trim())
                .FirstOrDefault(l => l.StartsWith("at ") && !Regex.IsMatch(l, @"^at (System|Android|AndroidX|Java|StandIn|Xamarin|Plugin|Com|Google|Newtonsoft)\."));
            Print($"{what}: {e.GetType().Name}: {e.Message}" + (at == null ? "" : " (" + Regex.Replace(at[3..], @" in .*[/\\]", ", ") + ")"));
        }

        // A fresh phone: device data, an empty task stack, the main thread, and the app's resources and receivers.
        internal static void Boot(JObject data, string dataDir, Type resource)
        {
            HttpWatch.Reset();
            Ui?.Stop();
            Data = data; DataDir = dataDir; R = resource; App = resource.Assembly;
            Package = Text("packageName") ?? "welrivo.app";
            ResDir = Path.Combine(Path.GetDirectoryName(App.Location) ?? AppContext.BaseDirectory, "Resources");
            foreach (var l in new System.Collections.IList[] { Stack, Dialogs, Windows, Listeners, Receivers, Cameras }) l.Clear();
            xml.Clear(); types.Clear(); strings = null; Popup = null; Call = CallState.Idle; CallNumber = LastRequest = null; Out.Clear();
            HashSet<string> Set(string k) => new(((JArray)data["permissions"]?[k] ?? new JArray()).Select(t => P + (string)t));
            (Granted, Grants, Refused) = (Set("granted"), Set("userGrants"), new());
            Overlays = (bool?)data["canDrawOverlays"] ?? false;
            Environment.SetEnvironmentVariable("TZ", Text("timeZone") ?? "Europe/Vienna");
            TimeZoneInfo.ClearCachedData();
            var culture = CultureInfo.GetCultureInfo(Text("locale") ?? "de-AT");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            Ui = new Looper(culture);
            Application.Context = new Application();
            foreach (var t in App.GetTypes())
                if (t.GetCustomAttribute<BroadcastReceiverAttribute>() is { Enabled: true } && t.GetCustomAttribute<IntentFilterAttribute>() is { } f)
                    Receivers.Add((t, f.Actions));
        }

        internal static Type Launcher() => App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        internal static Java.Lang.Object Service(Context c, string name) => name switch
        {
            Context.LayoutInflaterService => LayoutInflater.From(c),
            Context.WindowService => Wm,
            Context.TelephonyService => Tm,
            Context.TelecomService => Telecom,
            _ => null
        };

        // Activities
        internal static void Start(Intent i)
        {
            if (i.Component != null)
            {
                Post(() =>
                {
                    var a = (Activity)Activator.CreateInstance(i.Component);
                    a.Intent = i;
                    Stack.Add(a);
                    a.Create();
                });
            }
            else if (i.Action == "android.settings.action.MANAGE_OVERLAY_PERMISSION")
            {
                Overlays |= (bool?)Data["userAllowsOverlay"] ?? false;
                Print($"> {i.Action} {i.Data}" + (Overlays ? " (the user allows drawing over other apps)" : ""));
            }
            else Print("> " + (i.Action == Intent.ActionView ? "view" : i.Action) + " " + i.Data);
        }

        internal static void Finish(Activity a)
        {
            if (a.Finished) return;
            a.Finished = true;
            Stack.Remove(a);
            Dialogs.RemoveAll(d => d.Owner == a);
            Post(a.Destroy);
        }

        internal static string Label(Activity a) => Value(a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? "");

        // Resources
        static (Dictionary<int, string> ById, Dictionary<string, int> ByName) Table(string kind)
        {
            var t = R.GetNestedType(kind)?.GetFields().Where(f => f.FieldType == typeof(int)).ToList() ?? new();
            var byName = t.ToDictionary(f => f.Name, f => (int)f.GetValue(null));
            return (byName.GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key), byName);
        }
        static readonly Dictionary<string, (Dictionary<int, string> ById, Dictionary<string, int> ByName)> tables = new();
        static (Dictionary<int, string> ById, Dictionary<string, int> ByName) T(string kind) =>
            tables.TryGetValue(R.FullName + kind, out var t) ? t : tables[R.FullName + kind] = Table(kind);
        internal static string Name(string kind, int id) => T(kind).ById.TryGetValue(id, out var n) ? n : null;
        internal static int Id(string kind, string name) => T(kind).ByName.TryGetValue(name, out var v) ? v : 0;

        static XElement Xml(string folder, string name)
        {
            var key = folder + "/" + name;
            if (xml.TryGetValue(key, out var x)) return x;
            var dir = Path.Combine(ResDir, folder);
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) : null;
            // A missing file throws FileNotFoundException, with Resources$NotFoundException only
            // in its message, not Android's Resources.NotFoundException type.
            return xml[key] = XDocument.Load(file ?? throw new FileNotFoundException($"Resources$NotFoundException: {key}.xml")).Root;
        }

        static Dictionary<string, string> Strings()
        {
            if (strings != null) return strings;
            strings = new();
            foreach (var f in new[] { "values", "values-" + CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName }.Select(d => Path.Combine(ResDir, d, "strings.xml")).Where(File.Exists))
                foreach (var s in XDocument.Load(f).Root.Elements("string")) strings[(string)s.Attribute("name")] = Unescape(s.Value);
            return strings;
        }

        static string Unescape(string v)
        {
            v = v.Trim();
            // Only a value quoted from its first to its last character keeps its whitespace;
            // Android also honours quoted runs inside a value.
            v = v.Length > 1 && v[0] == '"' && v[^1] == '"' ? v[1..^1] : Regex.Replace(v, @"\s+", " ");
            return Regex.Replace(v, @"\\(u[0-9a-fA-F]{4}|.)", m => m.Value[1] switch
            {
                'n' => "\n", 't' => "\t", 'u' => ((char)Convert.ToInt32(m.Value[2..], 16)).ToString(), var c => c.ToString()
            });
        }

        internal static string Str(int id, object[] args)
        {
            var name = Name("String", id);
            // Android throws Resources.NotFoundException; here an InvalidOperationException
            // carries that name in its message.
            if (name == null || !Strings().TryGetValue(name, out var s)) throw new InvalidOperationException($"Resources$NotFoundException: String resource ID #0x{id:x}");
            if (args == null || args.Length == 0) return s;
            int next = 0;
            // Only %s, %d, %% and their n$ positional forms are filled in; any other specifier,
            // such as %.2f, stays in the text as written, where Android formats it. For "%2$s of
            // %1$s" with args {3, 5}, %2$s takes args[1] and %1$s takes args[0], giving "5 of 3".
            return Regex.Replace(s, @"%(?:(\d+)\$)?([sd%])", m => m.Groups[2].Value == "%" ? "%"
                : Convert.ToString(args[(m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : ++next) - 1], CultureInfo.CurrentCulture));
        }

        internal static string Value(string v) => v.StartsWith("@string/") && Strings().TryGetValue(v[8..], out var s) ? s : v;

        internal static DisplayMetrics Metrics()
        {
            var s = Data["screen"];
            return new DisplayMetrics { WidthPixels = (int?)s?["widthPixels"] ?? 1080, HeightPixels = (int?)s?["heightPixels"] ?? 2340, Density = (float?)s?["density"] ?? 2.625f };
        }

        // Layouts and menus
        internal static View Inflate(Context c, int layout, ViewGroup root, bool attach)
        {
            var x = Xml("layout", Name("Layout", layout) ?? throw new InvalidOperationException($"Resources$NotFoundException: layout #0x{layout:x}"));
            // A merge layout is added to root whatever attach says; Android's inflater throws
            // InflateException when a merge has no root or attach is false.
            if (x.Name.LocalName == "merge")
            {
                foreach (var e in x.Elements()) root.AddView(Make(c, e, root));
                return root;
            }
            var v = Make(c, x, root);
            if (root == null || !attach) return v;
            root.AddView(v);
            return root;
        }

        static View Make(Context c, XElement e, ViewGroup parent)
        {
            string A(string n, string ns = Ns) => (string)e.Attribute(XName.Get(n, ns));
            View v;
            if (e.Name.LocalName == "include" && A("layout", "") is { } l) v = Make(c, Xml("layout", l[(l.IndexOf('/') + 1)..]), parent);
            else
            {
                var k = ViewType(e.Name.LocalName).GetConstructors().Where(k => k.GetParameters().FirstOrDefault()?.ParameterType == typeof(Context))
                    .OrderBy(k => k.GetParameters().Length == 2 ? 0 : 1).First();
                try
                {
                    v = (View)k.Invoke(k.GetParameters().Select((p, i) => i == 0 ? c : p.ParameterType == typeof(IAttributeSet) ? new Attrs(e) : p.HasDefaultValue ? p.DefaultValue : null).ToArray());
                }
                catch (TargetInvocationException x) { ExceptionDispatchInfo.Throw(x.InnerException); throw; }
                int w = Size(A("layout_width")), h = Size(A("layout_height"));
                v.LayoutParameters = parent?.Params(w, h) ?? new ViewGroup.MarginLayoutParams(w, h);
                if (v is ViewGroup g) foreach (var ch in e.Elements()) g.AddView(Make(c, ch, g));
                if (v is TextView tv && A("text") is { } t) tv.Text = Value(t);
                if (v is Google.Android.Material.Navigation.NavigationView nv && A("menu", Auto) is { } m) LoadMenu((Menu)nv.Menu, Id("Menu", m[(m.IndexOf('/') + 1)..]));
            }
            if (A("id") is { } id) v.Id = Id("Id", id[(id.IndexOf('/') + 1)..]);
            if (A("visibility") is { } vis) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            return v;
        }

        static int Size(string s)
        {
            if (s is null or "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (s is "match_parent" or "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            // Units other than dp, dip, sp and px, and dimension references, fall back to
            // wrap_content; sp is scaled by density alone, ignoring the font scale, and the cast
            // truncates where Android rounds: 3dp at density 2.625 is 7.875, so 7 px here against
            // 8 on a device.
            var m = Regex.Match(s, @"^([\d.]+)(dp|dip|sp|px)$");
            return !m.Success ? ViewGroup.LayoutParams.WrapContent
                : (int)(double.Parse(m.Groups[1].Value, Inv) * (m.Groups[2].Value == "px" ? 1 : Metrics().Density));
        }

        static Type ViewType(string n)
        {
            if (types.TryGetValue(n, out var t)) return t;
            var mine = typeof(View).Assembly;
            t = !n.Contains('.') ? mine.GetType("Android.Widget." + n) ?? mine.GetType("Android.Views." + n)
                : mine.GetTypes().Concat(App.GetTypes()).FirstOrDefault(x => x.FullName.Equals(n, StringComparison.OrdinalIgnoreCase)
                    || n.StartsWith("com.") && x.FullName.Equals(n[4..], StringComparison.OrdinalIgnoreCase));
            // An unknown or abstract tag inflates as a plain ViewGroup, where Android's inflater
            // throws InflateException for a class it cannot find.
            return types[n] = t != null && typeof(View).IsAssignableFrom(t) && !t.IsAbstract ? t : typeof(ViewGroup);
        }

        internal static void LoadMenu(Menu m, int res)
        {
            // Descendants also picks up the items of nested submenus, so they land in the one flat
            // item list rather than in a SubMenu as on Android.
            foreach (var i in Xml("menu", Name("Menu", res)).Descendants().Where(x => x.Name.LocalName == "item"))
            {
                string A(string n) => (string)i.Attribute(XName.Get(n, Ns));
                var id = A("id") ?? "";
                m.Items.Add(new MenuItem(Id("Id", id[(id.IndexOf('/') + 1)..]), Value(A("title") ?? ""), A("visible") != "false"));
            }
        }

        // Content providers
        internal static ICursor Query(string uri, string[] projection, string selection, string[] args, string sort)
        {
            var cols = new[] { "_id", "contact_id", "display_name", "data1", "number", "date", "type", "countryiso", "name", "duration" };
            var contacts = (JArray)Data["contacts"] ?? new JArray();
            var (perm, rows) = uri switch
            {
                ContactsUri => ("READ_CONTACTS", contacts.Select(c => new object[] { (long)c["id"], (long)c["id"], (string)c["name"], null, null, null, null, null, null, null })),
                PhonesUri => ("READ_CONTACTS", contacts.SelectMany(c => c["numbers"].Select(n => new object[] { null, (long)c["id"], (string)c["name"], (string)n, null, null, null, null, null, null }))),
                CallsUri => ("READ_CALL_LOG", ((JArray)Data["callLog"] ?? new JArray()).Select((c, i) => new object[] { (long)i + 1, null, null, null, (string)c["number"],
                    DateTimeOffset.Parse((string)c["date"], Inv).ToUnixTimeMilliseconds(), (long)c["type"], (string)c["countryIso"], (string)c["name"], (long?)c["duration"] ?? 0L })),
                _ => throw new ArgumentException("Unknown URI " + uri)
            };
            if (!Has(P + perm)) throw new Java.Lang.SecurityException($"Permission Denial: reading {uri} requires {P}{perm}");
            var list = rows.ToList();
            if (selection != null)
            {
                // Only a single "column = value" or "column = ?" condition is understood, with
                // args[0] taken for the placeholder; a provider on Android takes full SQL
                // selections.
                var m = Regex.Match(selection, @"^\s*(\w+)\s*=\s*(.+?)\s*$");
                int c = Array.IndexOf(cols, m.Groups[1].Value);
                var want = m.Groups[2].Value == "?" ? args[0] : m.Groups[2].Value.Trim('\'');
                list = list.Where(r => Convert.ToString(r[c], Inv) == want).ToList();
            }
            if (sort != null)
            {
                // Sorting goes by the first column named only, ascending unless the second word is
                // desc.
                var s = sort.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int c = Array.IndexOf(cols, s[0]);
                list = s.Length > 1 && s[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                    ? list.OrderByDescending(r => r[c] as IComparable).ToList() : list.OrderBy(r => r[c] as IComparable).ToList();
            }
            var shown = projection ?? cols;
            return new Cursor(shown, list.Select(r => shown.Select(n => Array.IndexOf(cols, n) is var i and >= 0 ? r[i] : null).ToArray()).ToList());
        }

        internal static bool Installed(string package) => ((JArray)Data["installedPackages"] ?? new JArray()).Any(p => (string)p == package);

        // Permissions
        internal static bool Has(string p) => p == P + "SYSTEM_ALERT_WINDOW" ? Overlays : Granted.Contains(p) || Normal.Any(n => P + n == p);

        internal static bool[] Ask(string[] ps)
        {
            var asked = ps.Where(p => !Has(p)).Distinct().ToList();
            foreach (var p in asked)
                if (p != P + "SYSTEM_ALERT_WINDOW" && Grants.Contains(p)) { Granted.Add(p); Refused.Remove(p); }
                else Refused.Add(p);
            if (asked.Count > 0) Print("> permission request: " + string.Join(", ", asked.Select(p => p.Replace(P, "") + (Has(p) ? " allowed" : " denied"))));
            return ps.Select(Has).ToArray();
        }

        internal static void RequestPermissions(Activity a, string[] ps, int code)
        {
            var sig = a.GetHashCode() + "|" + code + "|" + string.Join(",", ps) + "|" + string.Join(",", ps.Select(Has));
            Repeats = sig == LastRequest ? Repeats + 1 : 0;
            LastRequest = sig;
            // From the fourth identical request in a row (same activity, code, permissions and
            // grant state) no callback is posted at all, whereas Android answers every request.
            if (Repeats >= 3) { Print("# permission request repeated with no change: not answered again"); return; }
            var r = Ask(ps).Select(g => g ? Permission.Granted : Permission.Denied).ToArray();
            Post(() => a.OnRequestPermissionsResult(code, ps, r));
        }

        // Calls and places
        internal static string CallerShown => Has(P + "READ_CALL_LOG") ? CallNumber ?? "" : "";

        internal static void SetCall(CallState s, string number)
        {
            Call = s;
            CallNumber = number ?? CallNumber;
            // Listeners are called synchronously on the calling thread, not on the looper each
            // listener was created on as on Android.
            foreach (var l in Listeners.ToList()) l.OnCallStateChanged(s, CallerShown);
            if (Has(P + "READ_PHONE_STATE"))
            {
                var i = new Intent(TelephonyManager.ActionPhoneStateChanged)
                    .PutExtra(TelephonyManager.ExtraState, s == CallState.Ringing ? TelephonyManager.ExtraStateRinging : s == CallState.Offhook ? TelephonyManager.ExtraStateOffhook : TelephonyManager.ExtraStateIdle);
                if (CallerShown != "") i.PutExtra(TelephonyManager.ExtraIncomingNumber, CallerShown);
                foreach (var r in Receivers.Where(r => r.Actions.Contains(i.Action)))
                    ((BroadcastReceiver)Activator.CreateInstance(r.Type)).OnReceive(Application.Context, i);
            }
            else Print("# the phone state is not broadcast to the app: it lacks READ_PHONE_STATE");
            if (s == CallState.Idle) CallNumber = null;
        }

        internal static Xamarin.Essentials.Location Position(string key) =>
            Data[key] is JObject p ? new Xamarin.Essentials.Location((double)p["latitude"], (double)p["longitude"]) : null;

        internal static IEnumerable<Android.Locations.Address> Places() => ((JArray)Data["geocoder"] ?? new JArray()).Select(a => new Android.Locations.Address
        {
            Thoroughfare = (string)a["thoroughfare"], FeatureName = (string)a["featureName"], PostalCode = (string)a["postalCode"],
            Locality = (string)a["locality"], CountryName = (string)a["countryName"], Latitude = (double)a["latitude"], Longitude = (double)a["longitude"]
        });

        internal static double Metres(double lat1, double lon1, double lat2, double lon2)
        {
            double r = Math.PI / 180, a = Math.Pow(Math.Sin((lat2 - lat1) * r / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin((lon2 - lon1) * r / 2), 2);
            return 12742000 * Math.Asin(Math.Sqrt(a));
        }

        internal static bool Quiet(int quietMs = 150, int maxMs = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < maxMs)
            {
                if (Ui.Idle && HttpWatch.Settled && Environment.TickCount64 - Ui.LastBusy >= quietMs)
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    return true;
                }
                Thread.Sleep(10);
            }
            return false;
        }
    }
}
