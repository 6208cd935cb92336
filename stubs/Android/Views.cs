// Stand-in for Mono.Android: Android.Views (views, inflater, menus, window manager) and Android.Widget (text, image, layouts, lists, popup menu).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using StandIn;

namespace Android.Views
{
    /// <summary>
    /// A plain in-memory view tree: nothing is measured, drawn or recycled, visibility is only a
    /// stored value, and lists build every row at once when laid out.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public class View(Context context, IAttributeSet attrs = null, int defStyle = 0) : Java.Lang.Object
    {
        public interface IOnClickListener { void OnClick(View v); }
        public interface IOnTouchListener { bool OnTouch(View v, MotionEvent e); }
        internal IOnClickListener ClickListener;
        internal IOnTouchListener TouchListener;
        public Context Context { get; } = context;
        public Resources Resources => Context.Resources;
        public int Id { get; set; }
        // Like Android's ViewRootImpl, a view shown in a window may be changed only on the main thread.
        public ViewStates Visibility
        {
            get;
            set
            {
                // Android throws CalledFromWrongThreadException here; this stub throws
                // InvalidOperationException, and only when the view's root is listed in
                // Droid.Windows.
                if (!Droid.Ui.OnThread && Droid.Windows.Contains(Root))
                {
                    const string wrong = "CalledFromWrongThreadException: Only the original thread that created a view hierarchy can touch its views.";
                    Droid.Print("! " + wrong);
                    throw new InvalidOperationException(wrong);
                }
                field = value;
            }
        }
        View Root => Parent?.Root ?? this;
        public bool Post(Action action) => Droid.Ui.Enqueue(action, busy: false);
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        internal void Attached(bool attached)
        {
            if (attached) OnAttachedToWindow(); else OnDetachedFromWindow();
            if (this is ViewGroup g) foreach (var c in g.Children) c.Attached(attached);
        }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        /// <summary>
        /// On Android, Width is the size from the last layout pass. Here it is the layout params
        /// width, so MatchParent, WrapContent or no params give 0.
        /// </summary>
        public int Width => Math.Max(0, LayoutParameters?.Width ?? 0);
        public event EventHandler Click;
        internal bool Clickable => ClickListener != null || Click != null;
        public void SetOnClickListener(IOnClickListener l) => ClickListener = l;
        public void SetOnTouchListener(IOnTouchListener l) => TouchListener = l;
        public bool PerformClick()
        {
            if (!Clickable) return false;
            ClickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return true;
        }
        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup(Context c, IAttributeSet a = null, int s = 0) : View(c, a, s)
    {
        internal readonly List<View> Children = new();
        /// <summary>
        /// Android throws IllegalStateException when the child already has a parent; this stub
        /// quietly moves it from its old parent.
        /// </summary>
        public void AddView(View child) { child.Parent?.RemoveView(child); child.Parent = this; Children.Add(child); }
        public void RemoveView(View child) { if (Children.Remove(child)) child.Parent = null; }
        internal override View Find(int id) => Id == id ? this : Children.Select(k => k.Find(id)).FirstOrDefault(v => v != null);
        internal virtual LayoutParams Params(int w, int h) => new MarginLayoutParams(w, h);

        public class LayoutParams(int width, int height) : Java.Lang.Object
        {
            public const int MatchParent = -1, WrapContent = -2;
            public int Width { get; set; } = width;
            public int Height { get; set; } = height;
        }

        public class MarginLayoutParams(int width, int height) : LayoutParams(width, height)
        {
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
        }
    }

    public class LayoutInflater(Context context) : Java.Lang.Object
    {
        public static LayoutInflater From(Context context) => new(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Droid.Inflate(context, resource, root, attachToRoot);
    }

    public interface IMenuItem { int ItemId { get; } IMenuItem SetVisible(bool visible); }
    public interface IMenu { IMenuItem FindItem(int id); }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2 }
    public class MotionEvent(MotionEventActions action, float rawX) : Java.Lang.Object
    {
        public MotionEventActions Action => action;
        public float RawX => rawX;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
        void AddView(View view, ViewGroup.LayoutParams @params);
        void RemoveView(View view);
    }

    public class Display : Java.Lang.Object
    {
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            // Only width, height and density are copied; the other DisplayMetrics fields keep what
            // they held.
            var m = Droid.Metrics();
            (outMetrics.WidthPixels, outMetrics.HeightPixels, outMetrics.Density) = (m.WidthPixels, m.HeightPixels, m.Density);
        }
    }

    /// <summary>
    /// The flags and format arguments are dropped; only size, type and gravity are kept.
    /// </summary>
    public class WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Format format) : ViewGroup.LayoutParams(w, h)
    {
        public WindowManagerTypes Type => type;
        public GravityFlags Gravity { get; set; }
    }

    public enum WindowManagerTypes { ApplicationOverlay = 2038 }
    [Flags] public enum WindowManagerFlags { ShowWhenLocked = 0x80000, TurnScreenOn = 0x200000 }
    [Flags] public enum GravityFlags { Top = 48, Start = 8388611 }

    public interface ISurfaceHolder { }

    public class SurfaceView(Context c, IAttributeSet a = null, int s = 0) : View(c, a, s), ISurfaceHolder
    {
        public ISurfaceHolder Holder => this;
    }
}

namespace Android.Widget
{
    public class TextView(Context c, IAttributeSet a = null, int s = 0) : View(c, a, s)
    {
        internal Color TextColor;
        internal TypefaceStyle Style;
        public string Text { get => field ?? ""; set; }
        public void SetText(int resid) => Text = Resources.GetText(resid);
        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// The typeface itself is ignored; only the style is kept.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Style = style;
    }

    public class EditText(Context c, IAttributeSet a = null, int s = 0) : TextView(c, a, s) { public InputTypes InputType { get; set; } }
    public class Button(Context c, IAttributeSet a = null, int s = 0) : TextView(c, a, s) { }
    public class ImageView(Context c, IAttributeSet a = null, int s = 0) : View(c, a, s)
    {
        internal int Image;
        public void SetImageResource(int resId) => Image = resId;
    }
    public class ImageButton(Context c, IAttributeSet a = null, int s = 0) : ImageView(c, a, s) { }
    public class LinearLayout(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s) { }
    public class FrameLayout(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s) { }
    public class ScrollView(Context c, IAttributeSet a = null, int s = 0) : FrameLayout(c, a, s) { }
    public class RelativeLayout(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s)
    {
        internal override ViewGroup.LayoutParams Params(int w, int h) => new LayoutParams(w, h);
        public new class LayoutParams(int w, int h) : MarginLayoutParams(w, h) { }
    }

    public interface IListAdapter
    {
        int Count { get; }
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter { public abstract T this[int position] { get; } }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        bool HasStableIds { get; }
        int GetChildrenCount(int groupPosition);
        Java.Lang.Object GetGroup(int groupPosition);
        Java.Lang.Object GetChild(int groupPosition, int childPosition);
        long GetGroupId(int groupPosition);
        long GetChildId(int groupPosition, int childPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        public abstract int GroupCount { get; }
        public abstract bool HasStableIds { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
    }

    public class ListView(Context c, IAttributeSet a = null, int s = 0) : ViewGroup(c, a, s)
    {
        IListAdapter adapter;
        internal bool Dirty;
        internal readonly List<(View Row, int Group, int Child)> Rows = new();
        public IListAdapter Adapter { get => adapter; set { adapter = value; Dirty = true; } }
        public virtual int Count => adapter?.Count ?? 0;
        public int GetPositionForView(View view)
        {
            for (var v = view; v != null; v = v.Parent)
            {
                int i = Rows.FindIndex(r => r.Row == v);
                if (i >= 0) return i;
            }
            return -1;
        }
        internal virtual IEnumerable<(int, int)> Items() => Enumerable.Range(0, Count).Select(i => (i, -1));
        internal virtual View Make(int g, int c) => adapter.GetView(g, null, this);
        /// <summary>
        /// Unlike Android, rows are neither recycled nor made lazily. Every item is built at once
        /// with a null convertView, and only after the adapter or the expanded groups changed.
        /// </summary>
        internal void Layout()
        {
            if (!Dirty) return;
            Dirty = false;
            Children.Clear();
            Rows.Clear();
            foreach (var (g, c) in Items().ToList())
            {
                var v = Make(g, c);
                AddView(v);
                Rows.Add((v, g, c));
            }
        }
    }

    public class ExpandableListView(Context c, IAttributeSet a = null, int s = 0) : ListView(c, a, s)
    {
        IExpandableListAdapter ea;
        internal readonly HashSet<int> Open = new();
        public void SetAdapter(IExpandableListAdapter adapter) { ea = adapter; Open.Clear(); Dirty = true; }
        public bool ExpandGroup(int groupPos) { Dirty = true; return Open.Add(groupPos); }
        public bool CollapseGroup(int groupPos) { Dirty = true; return Open.Remove(groupPos); }
        public override int Count => Items().Count();
        internal override IEnumerable<(int, int)> Items()
        {
            for (int g = 0; ea != null && g < ea.GroupCount; g++)
            {
                yield return (g, -1);
                for (int k = 0; Open.Contains(g) && k < ea.GetChildrenCount(g); k++) yield return (g, k);
            }
        }
        internal override View Make(int g, int k) => k < 0 ? ea.GetGroupView(g, Open.Contains(g), null, this)
            : ea.GetChildView(g, k, k == ea.GetChildrenCount(g) - 1, null, this);
    }

    public class PopupMenu(Context context, View anchor) : Java.Lang.Object
    {
        public IMenu Menu { get; } = new StandIn.Menu();
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) => Droid.LoadMenu((StandIn.Menu)Menu, menuRes);
        public void Show() => Droid.Popup = this;
        public void Dismiss() { if (Droid.Popup == this) Droid.Popup = null; }
        internal void Pick(IMenuItem item) { Dismiss(); MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item)); }

        public class MenuItemClickEventArgs(bool handled, IMenuItem item) : EventArgs
        {
            public bool Handled { get; set; } = handled;
            public IMenuItem Item { get; } = item;
        }
    }
}
