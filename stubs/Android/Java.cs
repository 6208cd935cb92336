// Stand-in for Mono.Android: Java.Lang/Java.Util, Android.Runtime, Android.OS, Android.Net, Android.Text, Android.Graphics, Android.Util and the Android.Resource/Manifest constants.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    public class Object { }
    public class SecurityException(string message) : System.Exception(message) { }
}

namespace Java.IO { public class IOException(string message) : System.Exception(message) { } }

namespace Java.Util { public sealed class Objects { } }
namespace Android.Webkit { public sealed class MimeTypeMap { } }
namespace Android.Views.InputMethods { public sealed class InputMethodManager { } }
namespace Android.Text.Style { public sealed class StyleSpan { } }
namespace Android.Graphics.Drawables { public sealed class ColorDrawable { } }

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class Extensions
    {
        /// <summary>
        /// Only a CLR cast, throwing InvalidCastException unless the object already is a T;
        /// Mono.Android's JavaCast wraps the Java object in a new T when its Java type matches.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object o) where T : class => (T)(object)o;
    }
}

namespace Android.OS { public class Bundle : Java.Lang.Object { } }

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string s;
        Uri(string s) { this.s = s; }
        /// <summary>
        /// Parse just keeps the string; Android's Uri also exposes its scheme, path and query.
        /// </summary>
        public static Uri Parse(string s) => new(s);
        public override string ToString() => s;
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, ClassNumber = 2 }
}

namespace Android.Graphics
{
    public readonly struct Color(uint argb)
    {
        public int ToArgb() => (int)argb;
        public static Color Black => new(0xFF000000);
        public static Color DarkGray => new(0xFFA9A9A9);
        public static Color DarkGreen => new(0xFF006400);
        public static Color DarkOrange => new(0xFFFF8C00);
    }
    public class Typeface : Java.Lang.Object { }
    public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }
    public enum Format { Opaque = -1, Transparent = -2, Translucent = -3 }
}

namespace Android.Util
{
    public interface IAttributeSet { string GetAttributeValue(string ns, string name); }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedList<int, Java.Lang.Object> m = new();
        public int Size() => m.Count;
        public Java.Lang.Object ValueAt(int i) => m.Values[i];
        public void Append(int key, Java.Lang.Object value) => m[key] = value;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Drawable { public const int IcDialogAlert = 0x01080027, IcDialogInfo = 0x0108009b, IcInputDelete = 0x0108002a; }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
        }
    }
}
