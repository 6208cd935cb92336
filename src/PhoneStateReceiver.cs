using System;
using Android.App;
using Android.Content;
using Android.Telephony;
using WelriVo;

[BroadcastReceiver(Enabled = true, Exported = false, Name = "com.callmonitor.app.IncomingOutgoingBroadcastReceiver")]
[IntentFilter(new[] { TelephonyManager.ActionPhoneStateChanged, Intent.ActionNewOutgoingCall, Intent.ActionBootCompleted }, Priority = (int) IntentFilterPriority.HighPriority)]

/// <summary>
/// A broadcast receiver who listens for incoming and outgoing calls.
/// </summary>
public class PhoneStateReceiver : BroadcastReceiver
{
    /// <summary>
    /// Receives the specified context.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="intent">The intent.</param>
   
    public override void OnReceive(Context context, Intent intent)
    {
        if (TelephonyManager.ActionPhoneStateChanged == intent.Action)
        {
            RingingWindow currentWindow = RingingWindow.GetInstance();
            try
            {
                String state = intent.GetStringExtra(TelephonyManager.ExtraState);
                if (TelephonyManager.ExtraStateRinging == state)
                {                   
                    //Start processing
                    processRinging(context, intent);
                }
                if (TelephonyManager.ExtraStateOffhook == state)
                {
                    //Hide ringing view
                    currentWindow.Hide();
                }
                if (TelephonyManager.ExtraStateIdle == state)
                {
                    //Hide ringing view
                    currentWindow.Hide();
                }
            }
            catch 
            {
                currentWindow.Hide();
            }

        }

    }

    /// <summary>
    /// Processes the ringing.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="intent">The intent.</param>
    void processRinging(Context context, Intent intent)
    {
        AlPhoneStateListener alPhoneStateListener = new AlPhoneStateListener(context); 
                    
        TelephonyManager telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
        telephonyManager.Listen(alPhoneStateListener, Android.Telephony.PhoneStateListenerFlags.CallStateChanged); // basic telephony state listener    
    }


    /// <summary>
    /// Al telephony state listener
    /// </summary>
    /// <seealso cref="Android.Telephony.PhoneStateListener" />
    public class AlPhoneStateListener : PhoneStateListener
    {
        private Context context;

        public AlPhoneStateListener(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Called when [call state changed].
        /// </summary>
        /// <param name="state">The state.</param>
        /// <param name="incomingNumber">The incoming number.</param>
        public override void OnCallStateChanged(CallState state, String incomingNumber)
        {
            // Each ringing broadcast registers a new listener: it serves only the state it is given on registration.
            ((TelephonyManager)context.GetSystemService(Context.TelephonyService)).Listen(this, PhoneStateListenerFlags.None);
            if (state == CallState.Ringing)
            {
                Contact foundContact = Contact.FindContact(incomingNumber);
            
                RingingWindow window = RingingWindow.GetInstance();
                //Contact found
                if (foundContact != null)
                {
                    window.SetDataAsync(foundContact);
                    window.Show();
                }
            }
        }

    }
}
