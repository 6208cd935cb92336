// Stand-in for Mono.Android's Android.Telephony/Telecom/Locations, Xamarin.Essentials (Android flavour), Plugin.Permissions and Plugin.Messaging.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Android.Telephony
{
    public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }
    [Flags] public enum PhoneStateListenerFlags { None = 0, CallStateChanged = 32 }

    public class PhoneStateListener : Java.Lang.Object
    {
        public virtual void OnCallStateChanged(CallState state, string incomingNumber) { }
    }

    public class TelephonyManager : Java.Lang.Object
    {
        public const string ActionPhoneStateChanged = "android.intent.action.PHONE_STATE", ExtraState = "state", ExtraIncomingNumber = "incoming_number",
            ExtraStateRinging = "RINGING", ExtraStateOffhook = "OFFHOOK", ExtraStateIdle = "IDLE";
        public string Line1Number => Droid.Has(Droid.P + "READ_PHONE_STATE") || Droid.Has(Droid.P + "READ_PHONE_NUMBERS") ? Droid.Text("ownNumber")
            : throw new Java.Lang.SecurityException("getLine1Number: neither READ_PHONE_STATE nor READ_PHONE_NUMBERS");
        public void Listen(PhoneStateListener listener, PhoneStateListenerFlags events)
        {
            Droid.Listeners.Remove(listener);
            if (events == PhoneStateListenerFlags.None) return;
            Droid.Listeners.Add(listener);
            listener.OnCallStateChanged(Droid.Call, Droid.CallerShown);
        }
    }

    public static class PhoneNumberUtils
    {
        public static string FormatNumber(string phoneNumber, string defaultCountryIso)
        {
            try
            {
                var u = PhoneNumbers.PhoneNumberUtil.GetInstance();
                return u.FormatInOriginalFormat(u.ParseAndKeepRawInput(phoneNumber, defaultCountryIso), defaultCountryIso);
            }
            catch (Exception) { return null; }
        }
    }
}

namespace Android.Telecom
{
    public class TelecomManager : Java.Lang.Object
    {
        public void AcceptRingingCall()
        {
            if (!Droid.Has(Droid.P + "ANSWER_PHONE_CALLS")) throw new Java.Lang.SecurityException("acceptRingingCall: no ANSWER_PHONE_CALLS");
            if (Droid.Call != Android.Telephony.CallState.Ringing) return;
            // The call isn't really answered: this only prints, then a later main-thread turn
            // moves the call to off-hook and reports the change.
            Droid.Print("> answer call " + Droid.CallNumber);
            Droid.Post(() => Droid.SetCall(Android.Telephony.CallState.Offhook, Droid.CallNumber));
        }
        public void ShowInCallScreen(bool showDialpad) => Droid.Print("> in-call screen" + (showDialpad ? " with dialpad" : ""));
    }
}

namespace Android.Locations
{
    public class Address : Java.Lang.Object
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Thoroughfare { get; set; }
        public string FeatureName { get; set; }
        public string PostalCode { get; set; }
        public string Locality { get; set; }
        public string CountryName { get; set; }
    }

    public class Geocoder(Context context) : Java.Lang.Object
    {
        // Without the geocoder's network service (device data "geocoderService": false) it fails as Android's does.
        public Task<IList<Address>> GetFromLocationAsync(double latitude, double longitude, int maxResults) =>
            (bool?)Droid.Data["geocoderService"] == false ? Task.FromException<IList<Address>>(new Java.IO.IOException("Service not Available")) : Task.FromResult<IList<Address>>(Droid.Places().Select(a => (a, d: Droid.Metres(latitude, longitude, a.Latitude, a.Longitude)))
                .Where(x => x.d <= 300).OrderBy(x => x.d).Take(maxResults).Select(x => x.a).ToList());

        /// <summary>
        /// Matches only places whose thoroughfare and feature name, joined by a space, and whose
        /// postal code all occur in the query text; unlike Android's Geocoder it never throws
        /// IOException, even with "geocoderService" false.
        /// </summary>
        public IList<Address> GetFromLocationName(string locationName, int maxResults) =>
            Droid.Places().Where(a => locationName.Contains(a.Thoroughfare + " " + a.FeatureName) && locationName.Contains(a.PostalCode)).Take(maxResults).ToList();

        public Task<IList<Address>> GetFromLocationNameAsync(string locationName, int maxResults) => Task.Run(() => GetFromLocationName(locationName, maxResults));
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Empty here; Xamarin.Essentials stores the activity so later calls can use it.
        /// </summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle) { }
        /// <summary>
        /// Empty, so results are not passed on to pending Essentials permission requests as the
        /// library does.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class Permissions { }

    public class FeatureNotSupportedException(string message = null) : NotSupportedException(message) { }
    public class FeatureNotEnabledException(string message = null) : InvalidOperationException(message) { }
    public class PermissionException(string message = null) : UnauthorizedAccessException(message) { }

    public class Location(double latitude, double longitude)
    {
        public double Latitude { get; set; } = latitude;
        public double Longitude { get; set; } = longitude;
    }

    public enum GeolocationAccuracy { Default, Low, Medium, High }
    public class GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout) { }

    public static class Geolocation
    {
        public static Task<Location> GetLocationAsync() => Task.FromResult(Droid.Position("position"));
        /// <summary>
        /// Ignores the accuracy, the timeout and the cancellation token, and checks no location
        /// permission, which Xamarin.Essentials does.
        /// </summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => GetLocationAsync();
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Droid.Position("lastKnownPosition"));
    }

    public enum NavigationMode { None, Default, Driving, Walking }
    public class MapLaunchOptions
    {
        public string Name { get; set; }
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            if (!Droid.Installed(Droid.Maps)) throw new FeatureNotSupportedException("No map application installed");
            Droid.Print(FormattableString.Invariant($"> map {location.Latitude},{location.Longitude} \"{options?.Name}\" {options?.NavigationMode}"));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Only prints the URI; nothing is launched.
        /// </summary>
        public static Task OpenAsync(string uri) { Droid.Print("> open " + uri); return Task.CompletedTask; }
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => System.IO.Directory.CreateDirectory(Droid.DataDir).FullName;
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Contacts, Phone }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : Plugin.Permissions.BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : Plugin.Permissions.BasePermission, new();
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);
    }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission(Permission permission) { internal readonly Permission Kind = permission; }
    public class ContactsPermission() : BasePermission(Permission.Contacts) { }
    public class PhonePermission() : BasePermission(Permission.Phone) { }
    public class CameraPermission() : BasePermission(Permission.Camera) { }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new Impl();

        sealed class Impl : IPermissions
        {
            static string[] Of(Permission p) => (p switch
            {
                Permission.Contacts => new[] { "READ_CONTACTS" },
                Permission.Phone => new[] { "READ_PHONE_STATE", "CALL_PHONE", "READ_CALL_LOG" },
                Permission.Camera => new[] { "CAMERA" },
                _ => new string[0]
            }).Select(n => Droid.P + n).ToArray();

            static PermissionStatus Status(bool ok) => ok ? PermissionStatus.Granted : PermissionStatus.Denied;
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(Status(Of(new T().Kind).All(Droid.Has)));
            /// <summary>
            /// Answers at once from the device data, with no dialog; the status is only ever
            /// Granted or Denied.
            /// </summary>
            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(Status(Droid.Ask(Of(new T().Kind)).All(g => g)));
            public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(Of(permission).Any(Droid.Refused.Contains));
        }
    }
}

namespace Plugin.Messaging
{
    public interface IPhoneCallTask
    {
        bool CanMakePhoneCall { get; }
        void MakePhoneCall(string number, string name = null);
    }

    public interface IMessaging { IPhoneCallTask PhoneDialer { get; } }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new Impl();

        sealed class Impl : IMessaging, IPhoneCallTask
        {
            public IPhoneCallTask PhoneDialer => this;
            /// <summary>
            /// Always true here, whatever the device data; the dialer below only prints the number.
            /// </summary>
            public bool CanMakePhoneCall => true;
            public void MakePhoneCall(string number, string name = null)
            {
                if (string.IsNullOrWhiteSpace(number)) throw new ArgumentNullException(nameof(number));
                Droid.Print("> dial " + number + (name == null ? "" : " (" + name + ")"));
            }
        }
    }
}
