// Stand-in for Mono.Android: Android.Content (Context, Intent, receivers, dialogs' interfaces), Android.Content.PM/Res, Android.Database and Android.Provider.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using StandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater", WindowService = "window", TelephonyService = "phone", TelecomService = "telecom";
        public virtual Resources Resources => Droid.Res;
        public virtual ContentResolver ContentResolver => Droid.Resolver;
        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => Droid.Package;
        public virtual PackageManager PackageManager => Droid.Pm;
        public virtual Java.Lang.Object GetSystemService(string name) => Droid.Service(this, name);
        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);
        public virtual void StartActivity(Intent intent) => Droid.Start(intent);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    [Flags] public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW", ActionMain = "android.intent.action.MAIN",
            ActionNewOutgoingCall = "android.intent.action.NEW_OUTGOING_CALL", ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        internal Type Component;
        internal readonly Dictionary<string, string> Extras = new();
        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(string action, Android.Net.Uri uri = null) { Action = action; Data = uri; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        /// <summary>
        /// Only string extras exist in this stub; Android's Intent also takes numbers, booleans,
        /// bundles and other types.
        /// </summary>
        public Intent PutExtra(string name, string value) { Extras[name] = value; return this; }
        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var v) ? v : null;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
    }

    public enum IntentFilterPriority { LowPriority = -1000, HighPriority = 1000 }

    public interface IDialogInterface { void Dismiss(); void Cancel(); }
    public interface IDialogInterfaceOnClickListener { void OnClick(IDialogInterface dialog, int which); }
    public class DialogClickEventArgs(int which) : EventArgs { public int Which { get; } = which; }

    public class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Droid.Query(uri.ToString(), projection, selection, selectionArgs, sortOrder);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public class ApplicationInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException(string name) : Exception(name) { }
        /// <summary>
        /// flags is ignored in this stub; on Android it asks for extra fields, such as metadata, in
        /// the returned ApplicationInfo.
        /// </summary>
        public ApplicationInfo GetApplicationInfo(string packageName, int flags) =>
            Droid.Installed(packageName) ? new ApplicationInfo() : throw new NameNotFoundException(packageName);
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics => Droid.Metrics();
        public string GetString(int id, params object[] formatArgs) => Droid.Str(id, formatArgs);
        public string GetText(int id) => Droid.Str(id, null);
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        int GetInt(int columnIndex);
        void Close();
    }
}

namespace Android.Provider
{
    using Android.Content;

    public static class ContactsContract
    {
        public static class Contacts
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse(Droid.ContactsUri);
            public static class InterfaceConsts { public const string Id = "_id", DisplayName = "display_name"; }
        }
        public static class CommonDataKinds
        {
            public static class Phone
            {
                public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse(Droid.PhonesUri);
                public const string Number = "data1";
                public static class InterfaceConsts { public const string Id = "_id", ContactId = "contact_id", DisplayName = "display_name"; }
            }
        }
    }

    public static class CallLog
    {
        public static class Calls
        {
            public static readonly Android.Net.Uri ContentUri = Android.Net.Uri.Parse(Droid.CallsUri);
            public const string Number = "number", Date = "date", Type = "type", CountryIso = "countryiso", CachedName = "name", Duration = "duration";
        }
    }

    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public static bool CanDrawOverlays(Context context) => Droid.Overlays;
        public static class Secure
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Any name other than AndroidId gives null in this stub, whereas Android returns the
            /// stored value of that secure setting.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? Droid.Text("androidId") : null;
        }
    }
}
