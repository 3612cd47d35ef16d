// Stand-in for Xamarin.Forms' Android renderer, effect and resource classes that 002 derives from or calls:
// VisualElementRenderer, ViewRenderer, EntryRenderer, ListViewRenderer, ProgressBarRenderer,
// WebViewRenderer, PageRenderer, ScrollViewRenderer, PlatformEffect, FormsWebViewClient, Platform,
// ResourceManager and the colour and view extensions. A renderer keeps its element and native control in
// step as the real ones do; nothing here draws.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement)
        {
        }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        AView View { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        void SetElement(VisualElement element);
        void UpdateLayout();
    }

    public class VisualElementRenderer<TElement> : global::Android.Widget.FrameLayout, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        /// <summary>Whether child elements get renderers made for them automatically.</summary>
        protected bool AutoPackage { get; set; } = true;

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                Platform.SetRenderer(element, this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Empty in this stub, as is OnLayout, so no child is measured or placed. The real renderer
        /// lays out the element's children here.
        /// </summary>
        public void UpdateLayout()
        {
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
                Element.PropertyChanged -= OnElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    /// <summary>A renderer with a native control.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
                RemoveView(Control);
            Control = control;
            AddView(control);
        }
    }

    /// <summary>Xamarin.Forms' EditText.</summary>
    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new FormsEditText(Context));
            if (e.NewElement != null)
                Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // This stub only copies Text from the element to the control. The real EntryRenderer
            // also writes typed text back to the element and keeps the placeholder, colours and
            // font in step.
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null)
                Control.Text = Element.Text;
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // The native list gets no adapter, so it shows no rows. The real renderer fills it
            // from the element's items.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.ListView(Context));
        }
    }

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        public ProgressBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.ProgressBar(Context) { Max = 10000 });
            if (e.NewElement != null)
                Control.Progress = (int)(e.NewElement.Progress * 10000);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == ProgressBar.ProgressProperty.PropertyName && Control != null)
                Control.Progress = (int)(Element.Progress * 10000);
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            // The native WebView is made but never given the element's Source, which the real
            // renderer loads.
            if (e.NewElement != null && Control == null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.SetWebViewClient(new FormsWebViewClient(this));
                SetNativeControl(webView);
            }
            base.OnElementChanged(e);
        }
    }

    /// <summary>Xamarin.Forms' web view client: the WebView's navigation goes through it.</summary>
    public class FormsWebViewClient : global::Android.Webkit.WebViewClient
    {
        /// <summary>
        /// This stub overrides no callback, so the base WebViewClient behaviour applies. The real
        /// client overrides the page-loading callbacks to raise the element's Navigating and
        /// Navigated events.
        /// </summary>
        public FormsWebViewClient(WebViewRenderer renderer)
        {
            Renderer = renderer;
        }

        protected WebViewRenderer Renderer { get; }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context)
        {
        }
    }

    public class ScrollViewRenderer : global::Android.Widget.ScrollView, IVisualElementRenderer
    {
        public ScrollViewRenderer(Context context) : base(context)
        {
        }

        public VisualElement Element { get; private set; }

        AView IVisualElementRenderer.View => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = element;
            if (element != null)
            {
                Platform.SetRenderer(element, this);
                if (ChildCount == 0)
                {
                    var horizontal = new global::Android.Widget.HorizontalScrollView(Context);
                    horizontal.AddView(new global::Android.Widget.FrameLayout(Context));
                    AddView(horizontal);
                }
            }
            var args = new VisualElementChangedEventArgs(oldElement, element);
            OnElementChanged(args);
            ElementChanged?.Invoke(this, args);
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e)
        {
        }

        public void UpdateLayout()
        {
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }
    }

    /// <summary>An effect on an Android view: Control is the element's native control, Container its renderer.</summary>
    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    /// <summary>The renderers of elements.</summary>
    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), default(IVisualElementRenderer));

        public static IVisualElementRenderer GetRenderer(VisualElement bindable) => (IVisualElementRenderer)bindable.GetValue(RendererProperty);

        public static void SetRenderer(VisualElement bindable, IVisualElementRenderer value) => bindable.SetValue(RendererProperty, value);

        /// <summary>Makes the element's registered renderer (ExportRenderer), or a plain one, and gives it the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var renderer = Internals.Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, context)
                ?? new VisualElementRenderer<VisualElement>(context);
            renderer.SetElement(element);
            return renderer;
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }

    public static class ViewExtensions
    {
        public static void RemoveFromParent(this AView view) => (view?.Parent as AViewGroup)?.RemoveView(view);
    }

    /// <summary>Finds the app's drawables by name in its generated Resource class.</summary>
    public static class ResourceManager
    {
        public static Type DrawableClass { get; set; }

        internal static void Init(Assembly masterAssembly)
        {
            DrawableClass = masterAssembly.GetTypes().FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
        }

        public static int GetDrawableByName(string name) => IdFromTitle(name, DrawableClass);

        public static global::Android.Graphics.Drawables.Drawable GetDrawable(this global::Android.Content.Res.Resources resource, string name)
        {
            int id = GetDrawableByName(name);
            return id == 0 ? null : resource.GetDrawable(id);
        }

        static int IdFromTitle(string title, Type type)
        {
            if (title == null || type == null)
                return 0;
            var name = Path.GetFileNameWithoutExtension(title);
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null ? (int)field.GetValue(null) : 0;
        }
    }
}
