// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Graphics, Android.AccessibilityServices
// and Xamarin.Android.Net: the members 002 calls. There is no screen here: views keep their properties and
// do no drawing; a toast's text is kept where the host can show it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }

    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public enum ImportantForAccessibility { Auto = 0, Yes = 1, No = 2, NoHideDescendants = 4 }

    public interface IViewParent
    {
        bool RequestSendAccessibilityEvent(View child, Android.Views.Accessibility.AccessibilityEvent e);
    }

    public class Window : Java.Lang.Object
    {
    }

    public class View : Java.Lang.Object
    {
        int left, top, right, bottom, measuredWidth, measuredHeight;

        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.Content.Res.Resources.System;
        public IViewParent Parent { get; internal set; }
        public int Id { get; set; }
        public bool SaveEnabled { get; set; } = true;
        public bool Focusable { get; set; }
        public ImportantForAccessibility ImportantForAccessibility { get; set; }
        public ViewStates Visibility { get; set; }
        public LayoutDirection LayoutDirection { get; set; }
        public int ScrollX { get; set; }
        public int MeasuredWidth => measuredWidth;
        public int MeasuredHeight => measuredHeight;
        public int Width => right - left;
        public int Height => bottom - top;
        public int Left => left;
        public int Top => top;
        public int Right => right;
        public int Bottom => bottom;
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }

        public event EventHandler Click;

        public void SetBackgroundColor(Android.Graphics.Color color) => BackgroundColor = color;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Android's Measure throws IllegalStateException when OnMeasure doesn't call
            // SetMeasuredDimension, and skips repeated measures with unchanged specs; this stub
            // always calls OnMeasure and checks nothing.
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // Width takes the spec's size whatever its mode, and height takes it only for Exactly,
            // else 0: an AtMost 500 height measures 0 here, where Android's default OnMeasure
            // gives 500 (and Unspecified gives the suggested minimum).
            SetMeasuredDimension(MeasureSpec.GetSize(widthMeasureSpec), MeasureSpec.GetMode(heightMeasureSpec) == MeasureSpecMode.Exactly ? MeasureSpec.GetSize(heightMeasureSpec) : 0);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            this.measuredWidth = measuredWidth;
            this.measuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            bool changed = l != left || t != top || r != right || b != bottom;
            left = l; top = t; right = r; bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        protected virtual void OnDetachedFromWindow() { }

        public bool PerformClick()
        {
            // Only the Click handlers run; Android's PerformClick also sends a ViewClicked
            // accessibility event, which this stub does not.
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public static class MeasureSpec
        {
            const int ModeMask = 0x3 << 30;

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        public void AddView(View child)
        {
            // A child that already has a parent is added anyway, staying in its old parent's list
            // with Parent moved here; Android throws IllegalStateException for a child that
            // already has a parent.
            children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (children.Remove(child))
                child.Parent = null;
        }

        public void RemoveAllViews()
        {
            foreach (var child in children)
                child.Parent = null;
            children.Clear();
        }

        public virtual bool RequestSendAccessibilityEvent(View child, Android.Views.Accessibility.AccessibilityEvent e) => true;

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction { ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

    [Flags]
    public enum ImeFlags { NoFullscreen = 33554432, NoExtractUi = 268435456, NoAccessoryAction = 536870912 }
}

namespace Android.Views.Accessibility
{
    [Flags]
    public enum EventTypes { ViewClicked = 1, ViewFocused = 8, ViewSelected = 4, Announcement = 16384 }

    public class AccessibilityEvent : Java.Lang.Object
    {
        public static AccessibilityEvent Obtain() => new AccessibilityEvent();

        public EventTypes EventType { get; set; }
        public string ClassName { get; set; }
        public string PackageName { get; set; }
        public View Source { get; private set; }

        public void SetSource(View source) => Source = source;
    }

    /// <summary>Accessibility services: none is enabled on this device.</summary>
    public class AccessibilityManager : Java.Lang.Object
    {
        public bool IsEnabled => false;

        public IList<Android.AccessibilityServices.AccessibilityServiceInfo> GetEnabledAccessibilityServiceList(Android.AccessibilityServices.FeedbackFlags feedbackTypeFlags) =>
            new List<Android.AccessibilityServices.AccessibilityServiceInfo>();
    }
}

namespace Android.AccessibilityServices
{
    [Flags]
    public enum FeedbackFlags { Spoken = 1, Haptic = 2, Audible = 4, Visual = 8, Generic = 16, AllMask = -1 }

    public class AccessibilityServiceInfo : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message over the screen. The texts shown are kept in <see cref="Shown"/> for the host to show.</summary>
    public class Toast : Java.Lang.Object
    {
        static readonly List<string> shown = new List<string>();

        Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        public string Text { get; }
        public ToastLength Duration { get; }

        /// <summary>Every toast text shown, oldest first.</summary>
        public static IReadOnlyList<string> Shown
        {
            get { lock (shown) return shown.ToList(); }
        }

        /// <summary>Raised with the text when a toast is shown.</summary>
        public static event Action<string> ToastShown;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            lock (shown) shown.Add(Text);
            ToastShown?.Invoke(Text);
        }
    }

    public interface ICheckable
    {
        bool Checked { get; set; }
        void Toggle();
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public Android.Content.Res.ColorStateList TextColors { get; private set; } = new Android.Content.Res.ColorStateList(Android.Graphics.Color.Black.ToArgb());
        public int TextCursorDrawable { get; private set; }

        public void SetTextCursorDrawable(int drawable) => TextCursorDrawable = drawable;
        public void SetTextColor(Android.Content.Res.ColorStateList colors) => TextColors = colors;
        public void SetTextColor(Android.Graphics.Color color) => TextColors = new Android.Content.Res.ColorStateList(color.ToArgb());
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class CompoundButton : Button, ICheckable
    {
        bool isChecked;

        public CompoundButton(Context context) : base(context) { }

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Toggle() => Checked = !Checked;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }

        public Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; set; } = new Android.Graphics.Drawables.Drawable();
        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; } = new Android.Graphics.Drawables.Drawable();
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public Color(byte r, byte g, byte b, byte a) { Argb = (a << 24) | (r << 16) | (g << 8) | b; }

        int Argb { get; }

        public byte A => (byte)(Argb >> 24);
        public byte R => (byte)(Argb >> 16);
        public byte G => (byte)(Argb >> 8);
        public byte B => (byte)Argb;

        public int ToArgb() => Argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));

        public static implicit operator int(Color color) => color.Argb;
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear = 0, Src = 1, SrcIn = 5, SrcOver = 3, Multiply = 13 }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// Any id gives a Bitmap that carries the id and no pixels, and the resources are ignored;
        /// Android's DecodeResource gives null when the resource can't be decoded.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public Color? ColorFilter { get; private set; }
        public PorterDuff.Mode ColorFilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>Android's HttpClient handler: this machine's network stack (the store's pages from its stand-in);
    /// with the phone offline (CrossConnectivity) a request fails as Android's does, with UnknownHostException.</summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
        protected override System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
        {
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                throw new Java.Net.UnknownHostException("Unable to resolve host \"" + request.RequestUri?.Host + "\": No address associated with hostname");
            }
            if (global::Android.Content.Store.Serves(request.RequestUri))
            {
                return System.Threading.Tasks.Task.FromResult(global::Android.Content.Store.Get(request.RequestUri));
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}

namespace Android.Text.Method
{
    /// <summary>Moves through the links of a text view (002 imports the namespace only).</summary>
    public class LinkMovementMethod : Java.Lang.Object
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
