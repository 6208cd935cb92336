// The stand-in phone and its user: starts the app on the Android stand-in, carries out typed commands and reads the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using Newtonsoft.Json.Linq;
using StandIn;

namespace WelriVo.Device
{
    public sealed class Handset : IDisposable
    {
        sealed class Oops(string message) : Exception(message) { }

        const string Commands = "show, type ID TEXT, click ID, row N ID, expand N, nav [ITEM], menu ITEM, dialog ok|cancel, back, ring NUMBER, offhook, idle, slide ID X, scan TEXT";

        public static string DefaultDevicePath() =>
            Environment.GetEnvironmentVariable("WELRIVO_DEVICE") is { Length: > 0 } p ? p
            : File.Exists("stubs/Device/device.json") ? "stubs/Device/device.json" : Path.Combine(AppContext.BaseDirectory, "device.json");

        public static string DefaultDataDir() =>
            Environment.GetEnvironmentVariable("WELRIVO_DEVICE_DATA") is { Length: > 0 } d ? d : Path.Combine(Path.GetTempPath(), "welrivo-device");

        // Loads the device data (edit may change it first), boots a fresh phone and starts the app's launcher activity.
        public static Handset Start(string deviceJsonPath = null, string dataDir = null, Action<JObject> edit = null)
        {
            using var file = new Newtonsoft.Json.JsonTextReader(File.OpenText(deviceJsonPath ?? DefaultDevicePath())) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None };
            var data = JObject.Load(file);
            edit?.Invoke(data);
            Droid.Boot(data, dataDir ?? DefaultDataDir(), typeof(WelriVo.Resource));
            if (Droid.Launcher() is { } main) Droid.Start(new Intent(Application.Context, main) { Action = Intent.ActionMain });
            else Droid.Print("! no activity says MainLauncher = true: nothing started");
            Droid.Quiet();
            return new Handset();
        }

        public void Dispose() => Droid.Ui.Stop();

        // Carries out one command, waits until the app is quiet, and returns what happened followed by the screen.
        public string Run(string command)
        {
            var words = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = words.ElementAtOrDefault(0) ?? "show", rest = words.ElementAtOrDefault(1)?.Trim() ?? "";
            Droid.LastRequest = null;
            try
            {
                if (verb == "scan") Scan(rest);
                else if (!Droid.Ui.Invoke(() => Do(verb, rest), 10000)) Droid.Print("! the app's main thread is blocked");
            }
            catch (Oops e) { Droid.Print("! " + e.Message); }
            catch (Exception e) { Droid.Crash(e); }
            Droid.Quiet();
            var sb = new StringBuilder();
            while (Droid.Out.TryDequeue(out var line)) sb.AppendLine(line);
            return sb.Append(Screen()).ToString();
        }

        static void Scan(string text)
        {
            var cams = Droid.Cameras.ToList();
            if (cams.Count == 0) throw new Oops("no camera is on");
            // Each running camera gets a single frame showing the text as a QR code, whereas a
            // real camera streams frames continuously.
            foreach (var c in cams) c.See(text);
        }

        static void Do(string verb, string rest)
        {
            var arg = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string a0 = arg.ElementAtOrDefault(0), a1 = arg.ElementAtOrDefault(1) ?? "";
            var top = Droid.Top;
            if (verb is "type" or "click" or "row" or "expand" or "slide" or "nav")
            {
                Droid.Popup = null;
                if (Droid.Windows.Count == 0 && OpenDialogs().Any()) throw new Oops("a dialog is open: dialog ok|cancel first");
            }
            switch (verb)
            {
                case "show": break;
                case "type":
                    (Find(a0) as TextView ?? throw new Oops(a0 + " takes no text")).Text = a1;
                    break;
                case "click":
                    if (!Find(a0).PerformClick()) throw new Oops(a0 + " does nothing when clicked");
                    break;
                case "row":
                    if (!Find(a1, Row(a0).Row.Row).PerformClick()) throw new Oops(a1 + " does nothing when clicked");
                    break;
                case "expand":
                    var (list, row) = Row(a0);
                    if (list is not ExpandableListView e || row.Child >= 0) throw new Oops("row " + a0 + " is no group");
                    if (!e.CollapseGroup(row.Group)) e.ExpandGroup(row.Group);
                    break;
                case "nav":
                    var nav = All(top?.Content).OfType<NavigationView>().FirstOrDefault() ?? throw new Oops("this screen has no drawer");
                    if (nav.Parent is DrawerLayout d) d.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
                    if (a0 != null) nav.Listener?.OnNavigationItemSelected(Item((Menu)nav.Menu, a0));
                    break;
                case "menu":
                    var popup = Droid.Popup ?? throw new Oops("no menu is open");
                    popup.Pick(Item((Menu)popup.Menu, rest));
                    break;
                case "dialog":
                    var dlg = OpenDialogs().LastOrDefault() ?? throw new Oops("no dialog is open");
                    int b = rest == "ok" ? 0 : rest == "cancel" ? 1 : throw new Oops("dialog ok|cancel");
                    var ad = dlg as AlertDialog;
                    if (ad?.Buttons[b].Text != null) ad.Press(b);
                    else if (ad != null && ad.Buttons.Any(x => x.Text != null)) throw new Oops("the dialog has no such button");
                    else dlg.Dismiss();
                    break;
                case "back":
                    if (Droid.Popup != null) Droid.Popup = null;
                    else if (OpenDialogs().LastOrDefault() is { } open) { if (open.Cancelable) open.Cancel(); }
                    else top?.OnBackPressed();
                    break;
                case "ring": Droid.SetCall(Android.Telephony.CallState.Ringing, a0 ?? throw new Oops("ring NUMBER")); break;
                case "offhook": Droid.SetCall(Android.Telephony.CallState.Offhook, null); break;
                case "idle": Droid.SetCall(Android.Telephony.CallState.Idle, null); break;
                case "slide":
                    var v = All(Find(a0)).FirstOrDefault(x => x.TouchListener != null) ?? throw new Oops(a0 + " cannot be dragged");
                    if (!float.TryParse(a1, CultureInfo.InvariantCulture, out float x)) throw new Oops("slide ID X");
                    // A real drag passes through several points. Here Down, Move and Up all carry
                    // the same RawX, so any offset the listener measures from Down is zero.
                    foreach (var act in new[] { MotionEventActions.Down, MotionEventActions.Move, MotionEventActions.Up })
                        v.TouchListener.OnTouch(v, new MotionEvent(act, x));
                    break;
                default: throw new Oops("unknown command; commands: " + Commands);
            }
        }

        static IEnumerable<Dialog> OpenDialogs() => Droid.Dialogs.Where(d => d.Owner is not Activity || d.Owner == Droid.Top).ToList();

        static IMenuItem Item(Menu m, string name) =>
            m.Items.FirstOrDefault(i => i.IsVisible && (Droid.Name("Id", i.ItemId) == name || string.Equals(i.Title, name, StringComparison.OrdinalIgnoreCase)))
            ?? throw new Oops("no menu item " + name);

        static (ListView List, (View Row, int Group, int Child) Row) Row(string n)
        {
            var list = Roots().SelectMany(All).OfType<ListView>().FirstOrDefault(l => l.Rows.Count > 0) ?? throw new Oops("no list with rows is shown");
            return int.TryParse(n, out int i) && i >= 1 && i <= list.Rows.Count ? (list, list.Rows[i - 1]) : throw new Oops($"no row {n} (rows 1..{list.Rows.Count})");
        }

        static View Find(string name, View root = null)
        {
            int id = Droid.Id("Id", name ?? "");
            if (id == 0) throw new Oops("no id named " + name);
            return (root == null ? Roots() : new[] { root }).SelectMany(All).FirstOrDefault(v => v.Id == id) ?? throw new Oops(name + " is not on the screen");
        }

        // The overlay windows (top-most first), then the top activity's content.
        static IEnumerable<View> Roots() => Enumerable.Reverse(Droid.Windows).Append(Droid.Top?.Content).Where(v => v != null).ToList();

        // The visible views under v, depth first; lists lay out their rows first.
        static IEnumerable<View> All(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible) yield break;
            if (v is ListView l) l.Layout();
            yield return v;
            if (v is ViewGroup g && v is not NavigationView)
                foreach (var c in g.Children.ToList())
                    foreach (var x in All(c)) yield return x;
        }

        public string Screen()
        {
            string s = null;
            return Droid.Ui.Invoke(() => s = Render(), 5000) ? s : "! the app's main thread is blocked\n";
        }

        static string Render()
        {
            var sb = new StringBuilder();
            var top = Droid.Top;
            sb.AppendLine(top == null ? "== home screen (the app is closed) ==" : $"== {top.GetType().Name}: {Droid.Label(top)} ==");
            if (top != null) Views(top.Content, sb);
            foreach (var d in OpenDialogs().OfType<AlertDialog>())
            {
                sb.AppendLine("-- dialog: " + d.Title);
                if (!string.IsNullOrEmpty(d.Message)) sb.AppendLine("   " + d.Message.TrimEnd().Replace("\n", "\n   "));
                var buttons = string.Join(" ", d.Buttons.Select((b, i) => b.Text == null ? null : $"[{(i == 0 ? "ok" : "cancel")}: {b.Text}]").Where(b => b != null));
                if (buttons != "") sb.AppendLine("   " + buttons);
            }
            if (Droid.Popup?.Menu is Menu m)
            {
                sb.AppendLine("-- menu");
                foreach (var i in m.Items.Where(i => i.IsVisible)) sb.AppendLine($"   {Droid.Name("Id", i.ItemId)}: {i.Title}");
            }
            foreach (var w in Droid.Windows)
            {
                sb.AppendLine("== overlay ==");
                Views(w, sb);
            }
            return sb.ToString();
        }

        static void Views(View v, StringBuilder sb)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            string name = Droid.Name("Id", v.Id);
            if (v is NavigationView nav)
            {
                if (nav.Parent is DrawerLayout { Open: true })
                {
                    sb.AppendLine("-- drawer");
                    foreach (var i in ((Menu)nav.Menu).Items.Where(i => i.IsVisible)) sb.AppendLine($"   {Droid.Name("Id", i.ItemId)}: {i.Title}");
                }
                return;
            }
            if (v is ListView list)
            {
                list.Layout();
                var buttons = list.Rows.Select(r => Clickables(r.Row)).ToList();
                var all = buttons.SelectMany(b => b).Distinct().ToList();
                sb.AppendLine($"{name}: {list.Rows.Count} rows" + (all.Count > 0 ? $" (buttons: {string.Join(" ", all)})" : ""));
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    var texts = All(list.Rows[i].Row).OfType<TextView>().Select(t => t.Text?.Trim().Replace("\n", " / ")).Where(t => !string.IsNullOrEmpty(t));
                    sb.AppendLine($"  [{i + 1}] {(list.Rows[i].Child >= 0 ? "  " : "")}{string.Join(" | ", texts)}"
                        + (buttons[i].Count != all.Count ? $" {{{string.Join(" ", buttons[i])}}}" : ""));
                }
                return;
            }
            if (v is TextView t)
            {
                var text = t.Text ?? "";
                string shown = v is EditText ? $"[{text}]" : v is Button ? $"({text})" : text;
                if (v is EditText || text.Trim() != "") sb.AppendLine((name == null ? "" : name + ": ") + shown.Replace("\n", "\n    "));
            }
            else if (v.Clickable && name != null) sb.AppendLine(name + ": (button)");
            if (v is ViewGroup g) foreach (var c in g.Children.ToList()) Views(c, sb);
        }

        static List<string> Clickables(View row) => All(row).Where(v => v.Clickable && v.Id != 0).Select(v => Droid.Name("Id", v.Id)).ToList();
    }
}
