/*
 * Base class for the drawer-menu screens. A subclass passes its layout and drawer resource ids to
 * the constructor. OnCreate then inflates that layout, binds the toolbar and drawer toggle, and
 * registers itself as the navigation listener. It then calls the subclass's InitGuiAccess followed
 * by StartWorkflow. A navigation pick starts another screen, after which OnActivityChanged runs
 * and the drawer closes; Back closes an open drawer before leaving the screen.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using AndroidX.Core.View;
using Com.Google.Android.Gms.Vision;
using Com.Google.Android.Gms.Vision.Barcodes;
using Google.Android.Material.Navigation;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using WelriVo.Model;

namespace WelriVo
{
	public abstract class MenuActivity : AppCompatActivity, NavigationView.IOnNavigationItemSelectedListener
    {
        protected int layoutId;
		protected int drawerId;

		/// <summary>
		/// Looks the view up on every access rather than caching it, so it only works after
		/// SetContentView in OnCreate has run.
		/// </summary>
		protected DrawerLayout DrawerLayout => FindViewById<DrawerLayout>(drawerId);
		protected Toolbar Toolbar => FindViewById<Toolbar>(Resource.Id.toolbar_main);

		protected abstract void InitGuiAccess();
		protected abstract Task StartWorkflow();

		public MenuActivity(int layoutId, int drawerId)
        {
			this.layoutId = layoutId;
			this.drawerId = drawerId;
		}

        protected override void OnCreate(Bundle savedInstanceState)        
        {
            base.OnCreate(savedInstanceState);
			// Xamarin.Essentials needs this initialisation before subclasses use any of its APIs.
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            SetContentView(layoutId);

			// https://developer.android.com/training/appbar/setting-up
			var toolbar = Toolbar;
			SetSupportActionBar(toolbar);

			var drawer = DrawerLayout;
			// The toggle puts the drawer button on the toolbar, and SyncState sets its icon to
			// match whether the drawer is currently open.
			var drawerToggle = new ActionBarDrawerToggle(this, drawer, toolbar, Resource.String.open_drawer, Resource.String.close_drawer);
			drawer.AddDrawerListener(drawerToggle);
			drawerToggle.SyncState();


			var navView = FindViewById<NavigationView>(Resource.Id.nav_view);
			navView.SetNavigationItemSelectedListener(this);

            // InitGuiAccess must come first so the fields StartWorkflow uses are already bound.
            // StartWorkflow's task is not awaited, so OnCreate returns while its asynchronous work
            // continues.
            InitGuiAccess();
            StartWorkflow();
        }

		// lays search fields out side by side, as shares of the screen width
		protected void _setWidth(Android.Widget.EditText editText, double share, double offset)
		{
			int screenWidth = Resources.DisplayMetrics.WidthPixels;
			// Width and left margin are both fractions of the screen width. For example, 1080 px
			// with share 0.5 and offset 0.25 gives a 540 px field starting 270 px from the left.
			var layoutParams = new Android.Widget.RelativeLayout.LayoutParams((int)(screenWidth * share), ViewGroup.LayoutParams.WrapContent);
			layoutParams.LeftMargin = (int)(screenWidth * offset);
			editText.LayoutParameters = layoutParams;
		}

		// is called after a change between two menu activities
		protected virtual void OnActivityChanged() {
			
		}

		public bool OnNavigationItemSelected(IMenuItem item)
		{
			//https://stackoverflow.com/questions/6329103/android-starting-new-intent-and-clearing-the-activity-stack
			switch (item.ItemId)
			{
				case Resource.Id.settings:
					StartActivity(typeof(SettingsActivity));
					break;
				case Resource.Id.status:
					StartActivity(typeof(StatusActivity));
					break;
				case Resource.Id.registration:
					StartActivity(typeof(RegistrationActivity));
					break;
				case Resource.Id.missedCallsList:
					StartActivity(typeof(MissedCallsActivity));
					break;
				case Resource.Id.qrScanner:
					StartActivity(typeof(QrScannerActivity));
					break;
				case Resource.Id.todoList:
                    StartActivity(typeof(TodoListActivity));
                    break;
                case Resource.Id.visitList:
                    StartActivity(typeof(VisitListActivity));
                    break;
				case Resource.Id.contactGps:
                    StartActivity(typeof(ContactGpsActivity));
                    break;
                // Any item id not matched above opens ContactCallActivity.
                default:
					StartActivity(typeof(ContactCallActivity));
					break;
			}
			OnActivityChanged();
			DrawerLayout.CloseDrawer(GravityCompat.Start);
			return true;
		}

		public override void OnBackPressed()
		{
			var drawer = DrawerLayout;
			// Runs on every Back press, including one that only closes the drawer.
			OnActivityChanged();
			if (drawer.IsDrawerOpen(GravityCompat.Start))
			{
				drawer.CloseDrawer(GravityCompat.Start);
			}
			else
			{
				base.OnBackPressed();
			}
		}
	}

}
