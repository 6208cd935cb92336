/*
 * Shows a full-screen overlay over other apps while a call rings, filled with the caller's
 * details, and lets the user accept or dismiss the call by dragging one of two sliders. One lazily
 * created instance inflates the layout once and wires both sliders to listeners that call back
 * into it. SetDataAsync refills that same view for each call, and Show and Hide attach and detach
 * it through the window manager, guarded by a flag so repeated calls do nothing. Accepting goes
 * through the telecom service and then hides; dismissing only hides.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using System.Threading.Tasks;
using Android.Graphics;

namespace WelriVo
{
	public class RingingWindow
    {
		/// <summary>
		/// Accept-slider listener: each change whose reported x position is greater than 300 calls
		/// AcceptCall, so dragging past that point answers the call.
		/// </summary>
		private class MyOnImageSliderChangedListener : ImageTouchSlider.OnImageSliderChangedListener
		{
			private RingingWindow ringingWindow;

			public MyOnImageSliderChangedListener(RingingWindow ringingWindow)
			{
				this.ringingWindow = ringingWindow;
			}
			public void OnChanged(float xPosition, ImageTouchSlider slider)
			{
				if (xPosition > 300)
				{
					ringingWindow.AcceptCall();
				}
			}

		}

		/// <summary>
		/// Mirrors the accept listener for the deny slider, calling EndCall once the x position is
		/// greater than 300.
		/// </summary>
		private class MyOnImageSliderDenyChangedListener : ImageTouchSliderDeny.OnImageSliderDenyChangedListener
		{
			private RingingWindow ringingWindow;

			public MyOnImageSliderDenyChangedListener(RingingWindow ringingWindow)
			{
				this.ringingWindow = ringingWindow;
			}
			public void OnChanged(float xPosition, ImageTouchSliderDeny slider)
			{
				if (xPosition > 300)
				{
					ringingWindow.EndCall();
				}
			}
		}

		/// <summary>
		/// Created by the first GetInstance call and reused afterwards, so the inflated view and
		/// its slider listeners are built only once.
		/// </summary>
		static RingingWindow instance;
		Android.Content.Context context;
		View ringingView;
		/// <summary>
		/// True while ringingView is attached to the window manager; Show and Hide check it so the
		/// view is never added twice or removed when absent.
		/// </summary>
		bool isShown;

        /// <summary>
        /// Private, so the only way to get an instance is GetInstance. It uses the application
        /// context because the overlay belongs to no activity. The view is inflated without a
        /// parent, so its window layout comes from Show.
        /// </summary>
        RingingWindow()
		{
			context = Android.App.Application.Context;
			var layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
			ringingView = layoutInflater.Inflate(Resource.Layout.RingingCallWindow, null);

			var slider = ringingView.FindViewById<ImageTouchSlider>(Resource.Id.imageSlider);
			var sliderDeny = ringingView.FindViewById<ImageTouchSliderDeny>(Resource.Id.imageSliderDeny);
			
			slider.SetOnImageSliderChangedListener(new MyOnImageSliderChangedListener(this));
			sliderDeny.SetOnImageSliderDenyChangedListener(new MyOnImageSliderDenyChangedListener(this));
		}

        void cmdAcceptCall_Click(object sender, EventArgs e)
        {
			AcceptCall();
        }

        void cmdEndCall_Click(object sender, EventArgs e)
        {
			EndCall();
        }

        public static RingingWindow GetInstance()
        {
            if (instance == null)
            {
				instance = new RingingWindow();
            }

			return instance;
        }

        /// <summary>
        /// Every field is reset to hidden first, so nothing from a previous caller stays visible.
        /// The notes field defaults to the "no contact found" text, which remains for any contact
        /// type the switch does not handle.
        /// </summary>
        public async Task SetDataAsync(Contact contact)
        {
            var resources = context.Resources;

            var bigText = ringingView.FindViewById<TextView>(Resource.Id.bigText);
            var ansprechpartnerText = ringingView.FindViewById<TextView>(Resource.Id.ansprechpartnerText);
            var bigText2 = ringingView.FindViewById<TextView>(Resource.Id.bigText2);
			var adresse = ringingView.FindViewById<TextView>(Resource.Id.adresse);
			var adresse2 = ringingView.FindViewById<TextView>(Resource.Id.adresse2);
			var adresse3 = ringingView.FindViewById<TextView>(Resource.Id.adresse3);
            var notesHeader = ringingView.FindViewById<TextView>(Resource.Id.notesHeader);
            var notes = ringingView.FindViewById<TextView>(Resource.Id.notes);
			
			bigText.Visibility = ViewStates.Gone;
            ansprechpartnerText.Visibility = ViewStates.Gone;
            bigText2.Visibility = ViewStates.Gone;
            adresse.Visibility = ViewStates.Gone;
            adresse2.Visibility = ViewStates.Gone;
            adresse3.Visibility = ViewStates.Gone;
            notes.Visibility = ViewStates.Visible;
			notes.Text = context.GetString(Resource.String.phoneCall_noContactFound);
			notesHeader.Visibility = ViewStates.Gone;
   
            switch (contact.type)
            {
                case Contact.Number.HIDDEN:
                    bigText.SetText(Resource.String.callList_no_nameFound);
                    bigText.Visibility = ViewStates.Visible;
                    break;
                case Contact.Number.JUST_PHONE:
                case Contact.Number.FULL:
                    bigText.Text = contact.name;
					bigText.Visibility = ViewStates.Visible;

					if (!string.IsNullOrWhiteSpace(contact.ansprechpartnerName))
					{
						ansprechpartnerText.Text = contact.ansprechpartnerName;
						ansprechpartnerText.Visibility = ViewStates.Visible;
					}
        
					adresse.Text = contact.address1;
					adresse.Visibility = ViewStates.Visible;
					adresse2.Text = contact.address2;
					adresse2.Visibility = ViewStates.Visible;
					adresse3.Text = contact.address3;
					adresse3.Visibility = ViewStates.Visible;

	                // Notes fetched here take precedence. If they are empty, the contact's stored
	                // notes are shown under a header stamped with the phone list's last update
	                // time. If there are no stored notes either, the field is blanked.
	                string notesTmp = await PhoneListSync.GetContactNotes(contact.id, Constants.DEFAULT_CLIENT_TIMEOUT);

	                if (!string.IsNullOrEmpty(notesTmp))
	                {
	                    notes.Text = notesTmp;
	                }
	                else
	                {
                        if (contact.notes != null)
                        {
                            DateTime lastUpdated = PhoneListSync.GetPhonesMeta().lastUpdated;
                            notesHeader.Text = context.GetString(Resource.String.phoneCall_notice, lastUpdated.ToShortDateString() + " " + lastUpdated.ToShortTimeString());
							notesHeader.Visibility = ViewStates.Visible;
							notes.Text = contact.notes;
						}
						else
                        {
	                        notes.Text = string.Empty;
                        }
	                }
                    break;
                default:
                    break;
            }
        }

		/// <summary>
		/// Answers the ringing call through TelecomManager, which needs the answer-calls
		/// permission. It then brings up the system in-call screen with the dialpad shown and
		/// removes the overlay so that screen is not covered.
		/// </summary>
		public void AcceptCall()
		{
			var telecomManager = (Android.Telecom.TelecomManager)context.GetSystemService(Context.TelecomService);
			telecomManager.AcceptRingingCall();
			telecomManager.ShowInCallScreen(true);
			Hide();
		}

		/// <summary>
		/// Only removes the overlay; no telecom call is made here.
		/// </summary>
		public void EndCall()
		{
			Hide();
		}

		public void Show()
        {
			if (!isShown)
            {
				// Fills the screen as an application overlay, a window type that needs the
				// draw-over-other-apps permission. The flags let it appear above the lock screen
				// and switch the display on.
				var layoutParams = new WindowManagerLayoutParams(
					ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent, 
					WindowManagerTypes.ApplicationOverlay, WindowManagerFlags.ShowWhenLocked | WindowManagerFlags.TurnScreenOn, Format.Translucent);
                layoutParams.Gravity = GravityFlags.Top | GravityFlags.Start;

				var windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                windowManager.AddView(ringingView, layoutParams);

				isShown = true;
            }
        }

        public void Hide()
        {
            if (isShown)
            {
				var windowManager = context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
				windowManager.RemoveView(ringingView);

				isShown = false;
            }
        }
    }
}
