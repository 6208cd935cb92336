/*
 * Holds app-wide fixed values: the request codes, the timeout and distance defaults, the device's
 * UI language and the Android permission names the app works with.
 */
namespace WelriVo
{
    using Android.Content;
    using Android.Text;
    using Android.Util;
    using Java.Lang;
    using Plugin.Messaging;
    using Plugin.Permissions.Abstractions;
    using Android.Locations;
    using Xamarin.Essentials;
    using Plugin.Permissions;
    using WelriVo.Model;
    using Android.OS;
    using Android.Widget;
    using Android.Views;
    using static Xamarin.Essentials.Permissions;
    using System.Globalization;
    using static Android.Widget.PopupMenu;

    public static class Constants
    {
        public const string CLIENT_VERSION = "2025-02-16";
        public const string ELLIPSIS = "...";

        /// <summary>
        /// The two request codes differ so that a result callback can tell the runtime permission
        /// request apart from the overlay permission request.
        /// </summary>
        public const int PERMISSIONS_REQUEST_CODE = 1;
        public const int OVERLAY_PERMISSION_REQUEST_CODE = 2;
        public const double DEFAULT_CLIENT_TIMEOUT = 10000;
        public const int DEFAULT_DISTANCE = 1000;

        /// <summary>
        /// Read anew on every access, so it follows a change of UI culture; a German UI yields
        /// "de".
        /// </summary>
        public static string OsLanguage => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// Full Android permission identifiers as plain strings, the form the platform expects for
        /// runtime checks and requests.
        /// </summary>
        public static readonly string[] PERMISSION_LIST = {
            "android.permission.INTERNET",
            "android.permission.READ_CALL_LOG",
            "android.permission.READ_PHONE_NUMBERS",
            "android.permission.READ_PHONE_STATE",
            "android.permission.READ_CONTACTS",
            "android.permission.ANSWER_PHONE_CALLS",
            "android.permission.CALL_PHONE",
            "android.permission.PROCESS_OUTGOING_CALLS",
            "android.permission.RECEIVE_BOOT_COMPLETED",
            "android.permission.SYSTEM_ALERT_WINDOW",
            "android.permission.DISABLE_KEYGUARD",
            "android.permission.WRITE_EXTERNAL_STORAGE",
            "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.CAMERA",
            "android.permission.VIBRATE"
        };
    }
}
