/*
 * Shows the client version, the registration details and a repeatedly refreshed server status.
 * StartWorkflow begins the status polling, then either shows the registered user or reveals the
 * not-registered hint. Each status check clears the shared serverConnectionStatus field and starts
 * a watchdog timer that shows a timeout text if no result arrives within five seconds. When the
 * result does arrive, the full status text, including phone-list sync metadata, replaces whatever
 * is shown.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using WelriVo.Model;
using System;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;

namespace WelriVo
{
    [Activity(Label = "@string/button_nav_status")]
    public class StatusActivity : MenuActivity
    {
        private TextView textViewClientVersion;
        private TextView textViewServerStatusInformation;
        private TextView textViewRegistrationInformation;
        private TextView textViewNotRegistered;
        private Button buttonSyncUser;
        private ImageView imgUserBlocked;
        private ImageView imgUserInfo;

        /// <summary>
        /// Written by each _showServerStatusAsync call and read by its watchdog timer; null means
        /// no answer has arrived yet.
        /// </summary>
        private ServerConnectionStatus serverConnectionStatus = null;

        public StatusActivity() : base(Resource.Layout.status, Resource.Id.statusDrawerLayout) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void InitGuiAccess()
        {
            textViewClientVersion = (TextView)FindViewById(Resource.Id.textViewClientVersion);
            textViewServerStatusInformation = (TextView)FindViewById(Resource.Id.textViewServerStatusInformation);
            textViewRegistrationInformation = (TextView)FindViewById(Resource.Id.textViewRegistrationInformation);
            textViewNotRegistered = (TextView)FindViewById(Resource.Id.textViewNotRegistered);
            imgUserBlocked = (ImageView)FindViewById(Resource.Id.imageViewUserBlocked);
            imgUserInfo = (ImageView)FindViewById(Resource.Id.imageViewUserInfo);
            buttonSyncUser = (Button)FindViewById(Resource.Id.buttonSyncUser);

            textViewClientVersion.Text = Constants.CLIENT_VERSION;

            textViewNotRegistered.Click += (sender, e) => StartActivity(typeof(RegistrationActivity));
            buttonSyncUser.Click += async (sender, e) => {
                // Both texts are reset first so stale values are not shown. The phone list is
                // downloaded before the status is redrawn, so the sync time and duration shown
                // reflect that download.
                textViewServerStatusInformation.Text = Resources.GetText(Resource.String.message_status_unknown);
                textViewRegistrationInformation.Text = Resources.GetText(Resource.String.message_status_syncuser);
                await _showRegisteredUserInformationAsync();
                await PhoneListSync.downloadPhoneListAsync();
                await _showServerStatusAsync();
            };
        }

        protected override async Task StartWorkflow()
        {
            // Not awaited, so the status polling starts without waiting for the registration
            // check.
            _startShowingServerStatus();
            if (await Registration.IsRegistrationDoneAsync())
            {
                buttonSyncUser.Visibility = ViewStates.Visible;
                await _showRegisteredUserInformationAsync();
            }
            else
            {
                textViewNotRegistered.Visibility = ViewStates.Visible;
                imgUserBlocked.Visibility = ViewStates.Visible;
            }
        }

        private void _startShowingServerStatus()
        {
            // The first check runs immediately; its task is discarded, so its exceptions are not
            // observed here.
            _ = _showServerStatusAsync();

            int timerExecutionCount = 0;

            var timerServerStatus = new System.Timers.Timer();
            timerServerStatus.Interval = 10000;
            // Elapsed fires on a thread-pool thread, so the UI update is marshalled with
            // RunOnUiThread, and any failure inside it is swallowed.
            timerServerStatus.Elapsed += (sender, e) =>
            {
                RunOnUiThread(async () =>
                {
                    try
                    {
                        await _showServerStatusAsync();
                    }
                    catch { }
                });

                timerExecutionCount++;
                // The counter is shared through the closure, and the timer is disposed on the
                // sixth tick. Together with the first call this gives seven checks, at 0, 10, 20,
                // 30, 40, 50 and 60 seconds.
                if (timerExecutionCount > 5) timerServerStatus.Dispose();
            };
            timerServerStatus.Enabled = true;
            timerServerStatus.Start();
        }

        private async Task _showRegisteredUserInformationAsync()
        {
            AuthenticationToken token = Registration.GetAuthenticationToken();
            User user = await Registration.GetUserAsync();
            textViewRegistrationInformation.Text = String.Format("{0}:{1}\n\nClient Version: v{2}\nVertreterId: {3}\nFremdquelle: {4}", token?.User, token?.HwId, token?.ClientVersion, user?.VertreterId, user?.Fremdquelle);
        }

        private async Task _showServerStatusAsync()
        {
            TimeSpan startTime = DateTime.Now.TimeOfDay;
            serverConnectionStatus = null;

            var timer = new System.Timers.Timer();
            timer.Interval = 500;
            timer.Enabled = true;
            // Watchdog polled every 500 ms. It stops as soon as the field is non-null; after more
            // than 5000 ms without a result, it stops and shows the timeout text in bold dark
            // orange. Because the field is shared, a result from an overlapping call also ends
            // this watchdog.
            timer.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                if (serverConnectionStatus != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    return;
                }

                if ((DateTime.Now.TimeOfDay - startTime).TotalMilliseconds > 5000)
                {
                    timer.Stop();
                    timer.Dispose();

                    RunOnUiThread(new Action(() =>
                    {
                        try
                        {
                            // overall server status
                            textViewServerStatusInformation.SetTextColor(Android.Graphics.Color.DarkOrange);
                            textViewServerStatusInformation.SetTypeface(null, Android.Graphics.TypefaceStyle.Bold);
                            textViewServerStatusInformation.Text = Resources.GetText(Resource.String.message_status_dbserver_timeout);
                        }
                        catch { }
                    }));
                }
            });

            string serverStatusMessage = "server status unknown";
            // When the answer comes after the timeout, the text built below overwrites the timeout
            // message.
            serverConnectionStatus = await RestServiceHelper.CheckServerConnection();

            if (serverConnectionStatus != null)
            {
                // Online needs both the server and the database connection; a server connection
                // alone gives Database offline, and anything else gives Offline.
                string serverState = "Offline";
                if (serverConnectionStatus.ServerConnectionEstablished)
                    if (serverConnectionStatus.DatabaseConnectionEstablished) serverState = "Online";
                    else serverState = "Database offline";

                // For example, a reachable server and database with Information X and
                // ExecutionTime 80 give Server version: vX followed by Server status: Online
                // (80ms). A null result leaves only server status unknown.
                serverStatusMessage = "Server version: v" + serverConnectionStatus.Information;
                serverStatusMessage += string.Format("\nServer status: {0} ({1}ms)", serverState, serverConnectionStatus.ExecutionTime);
            }

            var phonesMeta = PhoneListSync.GetPhonesMeta();
            // Without sync metadata, the text ends with a pending notice instead of the last sync
            // time.
            if (phonesMeta != null)
            {
                serverStatusMessage += string.Format("\nPhones sync: {0:yyyy-MM-dd HH:mm} ({1}ms)", phonesMeta.lastUpdated, phonesMeta.updateDuration);
            }
            else
            {
                serverStatusMessage += "\nPhones sync pending...";
            }

            // overall server status
            bool isOnline = serverConnectionStatus != null && serverConnectionStatus.ServerConnectionEstablished && serverConnectionStatus.DatabaseConnectionEstablished;
            textViewServerStatusInformation.SetTextColor(isOnline ? Android.Graphics.Color.DarkGreen : Android.Graphics.Color.DarkOrange);
            textViewServerStatusInformation.SetTypeface(null, isOnline ? Android.Graphics.TypefaceStyle.Normal : Android.Graphics.TypefaceStyle.Bold);
            textViewServerStatusInformation.Text = serverStatusMessage;
            // The sync button is revealed after each completed check, whether or not the user is
            // registered.
            buttonSyncUser.Visibility = ViewStates.Visible;
        }
    }
}
