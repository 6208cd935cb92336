// Stand-in for Mono.Android's Android.App (activities, dialogs), AndroidX AppCompat/Core/DrawerLayout and Material's NavigationView.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute(string[] actions) : Attribute
    {
        public string[] Actions { get; } = actions;
        public int Priority { get; set; }
    }

    public class Application : Context
    {
        public static Android.Content.Context Context { get; internal set; }
    }

    public class Activity : Context
    {
        internal View Content;
        internal bool Finished;
        public Intent Intent { get; set; }
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnDestroy() { }
        internal void Create() => OnCreate(null);
        internal void Destroy() => OnDestroy();
        public virtual void SetContentView(int layoutResID) => Content = LayoutInflater.From(this).Inflate(layoutResID, null);
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public void RunOnUiThread(Action action) => Droid.Post(action);
        public ICursor ManagedQuery(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
        /// <summary>
        /// This stub ignores requestCode and only starts the intent; on Android the code comes back
        /// with the result in OnActivityResult.
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Droid.Start(intent);
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Finish();
        public virtual void Finish() => Droid.Finish(this);
    }

    public class Dialog(Context context) : Java.Lang.Object, IDialogInterface
    {
        internal readonly Context Owner = context;
        internal bool Cancelable = true;
        public bool IsShowing => Droid.Dialogs.Contains(this);
        public virtual void Show() { if (!IsShowing) Droid.Dialogs.Add(this); }
        public void Dismiss() => Droid.Dialogs.Remove(this);
        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        internal string Title, Message;
        internal readonly (string Text, Action<IDialogInterface, int> Do)[] Buttons = new (string, Action<IDialogInterface, int>)[2];
        AlertDialog(Context context) : base(context) { }
        internal void Press(int i) { Dismiss(); Buttons[i].Do?.Invoke(this, -1 - i); }

        public class Builder(Context context)
        {
            readonly AlertDialog d = new(context);
            /// <summary>
            /// The icon is ignored in this stub; Android shows it in the dialog's title area.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetTitle(int titleId) => SetTitle(context.GetString(titleId));
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetMessage(int messageId) => SetMessage(context.GetString(messageId));
            public Builder SetCancelable(bool cancelable) { d.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, (s, w) => handler?.Invoke(s, new DialogClickEventArgs(w)));
            public Builder SetPositiveButton(string text, IDialogInterfaceOnClickListener listener) => Button(0, text, (s, w) => listener?.OnClick(s, w));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, (s, w) => handler?.Invoke(s, new DialogClickEventArgs(w)));
            public Builder SetNegativeButton(string text, IDialogInterfaceOnClickListener listener) => Button(1, text, (s, w) => listener?.OnClick(s, w));
            Builder Button(int i, string text, Action<IDialogInterface, int> a) { d.Buttons[i] = (text, a); return this; }
            /// <summary>
            /// Returns the one dialog the builder holds, so repeated Create or Show calls give the
            /// same object, while Android's builder makes a new dialog each time.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
        internal AndroidX.AppCompat.Widget.Toolbar Bar;
        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => Bar = toolbar;
    }

    public class ActionBarDrawerToggle(Activity activity, AndroidX.DrawerLayout.Widget.DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        : Java.Lang.Object, AndroidX.DrawerLayout.Widget.DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// Does nothing in this stub; the real toggle updates the toolbar's drawer indicator to
        /// match the drawer state.
        /// </summary>
        public void SyncState() { }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s) { }
}

namespace AndroidX.DrawerLayout.Widget
{
    public class DrawerLayout(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s)
    {
        public interface IDrawerListener { }
        internal bool Open;
        /// <summary>
        /// The listener is dropped here, so no drawer callbacks ever fire, unlike AndroidX, which
        /// calls registered listeners as the drawer slides, opens and closes.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener) { }
        /// <summary>
        /// One flag serves every gravity in this stub, whereas the real layout tracks each drawer
        /// edge on its own.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => Open;
        public void OpenDrawer(int gravity) => Open = true;
        public void CloseDrawer(int gravity) => Open = false;
    }
}

namespace AndroidX.Core.View
{
    public static class GravityCompat { public const int Start = 8388611, End = 8388613; }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => Droid.Has(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Droid.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationView(Context c, IAttributeSet a = null, int s = 0) : FrameLayout(c, a, s)
    {
        public interface IOnNavigationItemSelectedListener { bool OnNavigationItemSelected(IMenuItem menuItem); }
        internal IOnNavigationItemSelectedListener Listener;
        public IMenu Menu { get; } = new StandIn.Menu();
        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => Listener = listener;
    }
}
