/*
 * Runs a registration screen that switches between an input state (user name field and register
 * button) and an information state (stored token and user details, with update and reset buttons).
 * StartWorkflow tries to read the device line number and, if one is found, registers with it;
 * otherwise it shows the input state. Both paths then refresh the information text and start a
 * phone list download. The button handlers register a typed name, refresh the status, or clear
 * local registration and the cached phone list after confirmation. InitGuiAccess must run before
 * any other method, because every other method uses the view fields it assigns.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using WelriVo.Model;
using Object = Java.Lang.Object;

namespace WelriVo
{
    [Android.App.Activity(Label = "@string/button_nav_registration")]
    public class RegistrationActivity : MenuActivity
    {
        /// <summary>
        /// View references are assigned once in InitGuiAccess; the two show methods and the status
        /// refresh only change their visibility, colour and text.
        /// </summary>
        TextView textViewRegistrationInformation;
        TextView textViewRegistrationWarning;
        ImageView imgRegistrationOk;
        EditText editTextUserName;
        Button buttonRegisterUser;
        Button buttonUpdateStatus;
        Button buttonResetRegistration;

        public RegistrationActivity() : base(Resource.Layout.registration, Resource.Id.nav_registration)
        {

        }

        /// <summary>
        /// Looks up each view by id and attaches the click handlers; every call adds another
        /// subscription to each button, so it should run once per activity instance.
        /// </summary>
        protected override void InitGuiAccess()
        {
            textViewRegistrationInformation = (TextView)FindViewById(Resource.Id.textViewRegistrationInformation);
            textViewRegistrationWarning = (TextView)FindViewById(Resource.Id.textViewRegistrationWarning);
            imgRegistrationOk = (ImageView)FindViewById(Resource.Id.imgRegistrationOk);
            
            buttonUpdateStatus = (Button)FindViewById(Resource.Id.buttonUpdateStatus);
            buttonUpdateStatus.Click += ButtonUpdateStatus_Click;
            buttonResetRegistration = (Button)FindViewById(Resource.Id.buttonResetRegistration);
            buttonResetRegistration.Click += ButtonResetRegistration_Click;

            editTextUserName = (EditText)FindViewById(Resource.Id.editTextUserName);
            buttonRegisterUser = (Button)FindViewById(Resource.Id.buttonRegisterUser);
            buttonRegisterUser.Click += ButtonRegisterUser_Click;
        }

        protected override async Task StartWorkflow()
        {
            // Stays null unless the telephony lookup yields a non-empty number, and null selects
            // the manual input path below.
            String alPhoneNumber = null;
            // Any exception while reading the line number is swallowed, which leaves alPhoneNumber
            // null so the screen falls back to manual input instead of aborting.
            try
            {
                TelephonyManager tMgr = (TelephonyManager)GetSystemService(TelephonyService);
                if (!string.IsNullOrEmpty(tMgr.Line1Number))
                {
                    alPhoneNumber = tMgr.Line1Number;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (!string.IsNullOrEmpty(alPhoneNumber))
                {
                    // The phone number itself is passed as the registration name, the same call
                    // the register button makes with a typed name.
                    var registrationResult = await Registration.ExecuteRegistrationAsync(alPhoneNumber);
                    if (registrationResult == RegistrationResult.Failed)
                    {
                        Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                        alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                        alert.SetTitle(Resources.GetText(Resource.String.registration));
                        alert.SetMessage(Resources.GetText(Resource.String.generalRegistrationError));
                        alert.Show();
                    }
                    else
                    {
                        _showRegistrationInformation();
                    }
                }
                else
                {
                    _showRegistrationInput();
                }
                // These two calls are not awaited, so StartWorkflow can finish before the
                // information text is rebuilt or the download completes.
                _setRegistrationInformationAsync();
                PhoneListSync.downloadPhoneListAsync();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetTitle(Resources.GetText(Resource.String.GeneralErrorFromServer));
                alert.SetMessage(Resources.GetText(Resource.String.GeneralErrorFromCommunication));
                alert.Show();
            }
        }

        /// <summary>
        /// Shows a placeholder text first, then reads the token synchronously and the user
        /// asynchronously and overwrites the text with both.
        /// </summary>
        private async Task _setRegistrationInformationAsync()
        {
            textViewRegistrationInformation.Text = Resources.GetText(Resource.String.registration_information);
            
            var token = Registration.GetAuthenticationToken();
            var user = await Registration.GetUserAsync();

            // Null-conditional access keeps a missing token or user from throwing; their fields
            // come out empty, so with no token the version line reads just "v".
            textViewRegistrationInformation.Text =
                $"{Resources.GetText(Resource.String.Registration)}:\t\t{token?.User}:{token?.HwId}\n\nClient Version:\t\t\tv{token?.ClientVersion}\nVertreterId:\t\t\t\t\t\t{user?.VertreterId}\nFremdquelle:\t\t\t\t{user?.Fremdquelle}";

            // With no user, the current visibility state is kept, whichever of the two show
            // methods last ran.
            if(user != null)
            {
                // This makes the warning visible and hides the ok image; the branch below then
                // sets both again.
                _showRegistrationInformation();
                // Either value being null counts as incomplete: for example, a VertreterId with a
                // null Fremdquelle still gives orange bold text and the warning.
                if (user.VertreterId == null || user.Fremdquelle == null)
                {
                    textViewRegistrationInformation.SetTextColor(Color.DarkOrange);
                    textViewRegistrationInformation.SetTypeface(null, TypefaceStyle.Bold);
                    textViewRegistrationWarning.Visibility = ViewStates.Visible;
                    imgRegistrationOk.Visibility = ViewStates.Invisible;
                }
                else
                {
                    textViewRegistrationInformation.SetTextColor(Color.Black);
                    textViewRegistrationInformation.SetTypeface(null, TypefaceStyle.Normal);
                    textViewRegistrationWarning.Visibility = ViewStates.Invisible;
                    imgRegistrationOk.Visibility = ViewStates.Visible;
                }
            }

        }

        /// <summary>
        /// Asks for confirmation before deleting anything; only the positive button changes state.
        /// </summary>
        void ButtonResetRegistration_Click(object sender, EventArgs e)
        {

            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
            alert.SetIcon(Android.Resource.Drawable.IcInputDelete);
            alert.SetTitle(this.Resources.GetText(Resource.String.resetRegistration));
            alert.SetMessage(this.Resources.GetText(Resource.String.resetRegistrationDetails));
            alert.SetPositiveButton(this.Resources.GetText(Resource.String.yes), (dialog, which) => {
                // Clears the stored registration, then the cached phone list, then returns the
                // screen to the input state.
                Registration.ClearLocalRegistration();
                PhoneListSync.ClearLocalCache();

                _showRegistrationInput();
            });

            // The empty handler only closes the dialog and leaves everything unchanged.
            alert.SetNegativeButton(this.Resources.GetText(Resource.String.cancel), (dialog, which) => {
            });

            alert.Show();
        }

        /// <summary>
        /// Repeats the final two steps of StartWorkflow without registering again, and likewise
        /// does not await either call.
        /// </summary>
        void ButtonUpdateStatus_Click(object sender, EventArgs e)
        {
            _setRegistrationInformationAsync();
            PhoneListSync.downloadPhoneListAsync();
        }

        /// <summary>
        /// As an async void event handler, it is wrapped entirely in the try block, so any
        /// exception up to the refresh call becomes the communication error dialog.
        /// </summary>
        async void ButtonRegisterUser_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads the text through a fresh lookup of the same id that editTextUserName
                // holds.
                string userName = ((EditText)FindViewById(Resource.Id.editTextUserName)).Text;
                
                // Only null or empty text is rejected here; a name consisting only of spaces
                // passes this check and is sent.
                if (string.IsNullOrEmpty(userName))
                {
                    Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alert.SetTitle(Resources.GetText(Resource.String.Registration));
                    alert.SetMessage(Resources.GetText(Resource.String.emptyRegistration));
                    alert.Show();
                    return;
                }

                var registrationResult = await Registration.ExecuteRegistrationAsync(userName);
                var token = Registration.GetAuthenticationToken();

                // One builder serves both outcomes, and only its icon and message differ between
                // failure and success.
                Android.App.AlertDialog.Builder alertDialog = new Android.App.AlertDialog.Builder(this);
                if (registrationResult == RegistrationResult.Failed)
                {
                    alertDialog.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                    alertDialog.SetTitle(Resources.GetText(Resource.String.registration));
                    alertDialog.SetMessage(Resources.GetText(Resource.String.generalRegistrationError));
                }
                else
                {
                    alertDialog.SetIcon(Android.Resource.Drawable.IcDialogInfo);
                    alertDialog.SetTitle(Resources.GetText(Resource.String.registration));
                    alertDialog.SetMessage(Resources.GetText(Resource.String.registrationOk));
                }
                alertDialog.Show();

                // The screen switches to the information state only on success, but the refresh
                // below runs in both cases and is not awaited.
                if (registrationResult != RegistrationResult.Failed)
                    _showRegistrationInformation();
                _setRegistrationInformationAsync();
            }
            catch (Exception)
            {
                Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(this);
                alert.SetIcon(Android.Resource.Drawable.IcDialogAlert);
                alert.SetTitle(Resources.GetText(Resource.String.GeneralErrorFromServer));
                alert.SetMessage(Resources.GetText(Resource.String.GeneralErrorFromCommunication));
                alert.Show();
            }
        }

        /// <summary>
        /// Input state: hides every information view, including the warning and the ok image, and
        /// shows only the name field and register button.
        /// </summary>
        private void _showRegistrationInput()
        {
            textViewRegistrationInformation.Visibility = ViewStates.Invisible;
            textViewRegistrationWarning.Visibility = ViewStates.Invisible;
            buttonUpdateStatus.Visibility = ViewStates.Invisible;
            buttonResetRegistration.Visibility = ViewStates.Invisible;
            imgRegistrationOk.Visibility = ViewStates.Invisible;

            editTextUserName.Visibility = ViewStates.Visible;
            buttonRegisterUser.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Information state: the warning starts visible and the ok image hidden until
        /// _setRegistrationInformationAsync checks the user fields.
        /// </summary>
        private void _showRegistrationInformation()
        {
            textViewRegistrationInformation.Visibility = ViewStates.Visible;
            textViewRegistrationWarning.Visibility = ViewStates.Visible;
            buttonUpdateStatus.Visibility = ViewStates.Visible;
            buttonResetRegistration.Visibility = ViewStates.Visible;
            imgRegistrationOk.Visibility = ViewStates.Invisible;

            editTextUserName.Visibility = ViewStates.Invisible;
            buttonRegisterUser.Visibility = ViewStates.Invisible;
        }
    }
}
