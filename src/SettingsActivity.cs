/*
 * Requests the permissions listed in Constants, both when the screen opens and from a button, and
 * offers another button that opens the app's system details page. Runtime permissions are
 * requested as one batch. Only once none of them is denied does the flow move on to the
 * draw-over-other-apps permission, which is granted through a system settings screen rather than a
 * runtime dialog.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace WelriVo
{
    [Activity(Label = "@string/button_nav_settings")]
    public class SettingsActivity : MenuActivity
    {
        private Button buttonCheckPermissions;
        private Button buttonRequestPermissions;

        public SettingsActivity() : base(Resource.Layout.settings, Resource.Id.settingsDrawerLayout) { }

        protected override void InitGuiAccess()
        {
            buttonCheckPermissions = (Button)FindViewById(Resource.Id.buttonCheckPermissions);
            buttonCheckPermissions.Click += ButtonCheckPermissions_Click;
            buttonRequestPermissions = (Button)FindViewById(Resource.Id.buttonRequestPermissions);
            buttonRequestPermissions.Click += ButtonRequestPermissions_Click;
        }

        /// <summary>
        /// Nothing here is awaited; it starts the same request sequence as the request button.
        /// </summary>
        protected override async Task StartWorkflow()
        {
            RequestPermissions();
        }

        private void ButtonCheckPermissions_Click(object sender, EventArgs e)
        {
            CheckPermissions();
        }

        private void ButtonRequestPermissions_Click(object sender, EventArgs e)
        {
            RequestPermissions();
        }

        private void CheckPermissions()
        {
            // Open the specific App Info page:
            Intent intent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + ApplicationContext.PackageName));
            // Starts the system settings page in a new task.
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivityForResult(intent, Constants.PERMISSIONS_REQUEST_CODE);
        }


        private void RequestPermissions()
        {
            // normal permissions
            foreach (string permission in Constants.PERMISSION_LIST)
            {
                // The overlay permission cannot be granted through the runtime dialog, so it is
                // skipped here and handled by the CanDrawOverlays check below.
                if (permission == Android.Manifest.Permission.SystemAlertWindow) continue;

                if (ContextCompat.CheckSelfPermission(this, permission) == Android.Content.PM.Permission.Denied)
                {
                    // On the first denied entry the whole list is requested at once and the method
                    // returns, so the overlay step waits until OnRequestPermissionsResult calls
                    // back in.
                    ActivityCompat.RequestPermissions(this, Constants.PERMISSION_LIST, Constants.PERMISSIONS_REQUEST_CODE);
                    return;
                }
            }
           //https://developer.android.com/reference/android/Manifest.permission#SYSTEM_ALERT_WINDOW
            
            if (!Android.Provider.Settings.CanDrawOverlays(this))
            {
                Intent intent = new Intent("android.settings.action.MANAGE_OVERLAY_PERMISSION", Android.Net.Uri.Parse("package:" + ApplicationContext.PackageName));
                StartActivityForResult(intent, Constants.OVERLAY_PERMISSION_REQUEST_CODE);
            }

        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Calls RequestPermissions again only when no returned permission other than the
            // overlay one is still denied, so the next pass reaches the overlay check. If any
            // permission remains denied, the sequence stops until the user presses a button.
            if ((requestCode == Constants.PERMISSIONS_REQUEST_CODE || requestCode == Constants.OVERLAY_PERMISSION_REQUEST_CODE)
                && !Array.Exists(permissions, p => p != Android.Manifest.Permission.SystemAlertWindow && ContextCompat.CheckSelfPermission(this, p) == Android.Content.PM.Permission.Denied)) { RequestPermissions(); }
        }

    }

}
