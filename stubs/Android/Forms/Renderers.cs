// Stands in for Xamarin.Forms.Platform.Android's renderer and effect bases the app's renderers derive from, and
// ColorExtensions. A renderer gets its element and creates its native view; nothing is drawn.
using System;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Widget;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            Element = element;
            // Only the background color is applied in this stub; a Default color leaves the view's
            // background unchanged. Xamarin.Forms' renderer also tracks opacity, visibility, scale
            // and translation.
            if (element != null && element.BackgroundColor != Color.Default)
            {
                SetBackgroundColor(element.BackgroundColor.ToAndroid());
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) => ElementChanged?.Invoke(this, e);
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl() => null;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }

        /// <summary>The native view is created when the first element arrives.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            // In this stub the base class creates and attaches the native view before
            // ElementChanged is raised, so Control is already set when a derived OnElementChanged
            // runs. In Xamarin.Forms, each concrete renderer, such as EntryRenderer, creates it in
            // its own OnElementChanged.
            if (Control == null && e.NewElement != null && CreateNativeControl() is TNativeView control)
            {
                SetNativeControl(control);
            }
            base.OnElementChanged(e);
        }
    }

    public class Platform
    {
        // The renderer made for each element on screen (FormsAppCompatActivity fills it as it draws).
        internal static readonly ConditionalWeakTable<Element, IVisualElementRenderer> Renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();

        /// <summary>The renderer the platform made for the element; null until it is drawn.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element) => Renderers.TryGetValue(element, out var renderer) ? renderer : null;

        /// <summary>The element's exported renderer (else a plain one), given the element.</summary>
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Registrar.Registered.GetHandlerType(element.GetType());
            var renderer = type != null ? (IVisualElementRenderer)Activator.CreateInstance(type, context) : new DefaultRenderer(context);
            renderer.SetElement(element);
            return renderer;
        }

        private sealed class DefaultRenderer : VisualElementRenderer<VisualElement>
        {
            public DefaultRenderer(Context context) : base(context)
            {
            }
        }
    }

    public class FormsEditText : EditText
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

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);
    }

    public class SearchBarRenderer : ViewRenderer<SearchBar, SearchView>
    {
        public SearchBarRenderer(Context context) : base(context)
        {
        }

        protected override SearchView CreateNativeControl() => new SearchView(Context);
    }

    public class ListViewRenderer : ViewRenderer<ListView, global::Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Widget.ListView CreateNativeControl() => new global::Android.Widget.ListView(Context);
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override global::Android.Webkit.WebView CreateNativeControl() => new global::Android.Webkit.WebView(Context);
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color(Channel(self.R), Channel(self.G), Channel(self.B), Channel(self.A));

        private static int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>A Frame as a card view; Control is the card itself.</summary>
    public class FrameRenderer : global::AndroidX.CardView.Widget.CardView, IVisualElementRenderer
    {
        public FrameRenderer(Context context) : base(context)
        {
        }

        protected global::AndroidX.CardView.Widget.CardView Control => this;
        protected Frame Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (Frame)element;
            // In this stub the card takes nothing from the Frame (no background, corner radius,
            // shadow or content), unlike Xamarin.Forms' FrameRenderer. Only derived overrides of
            // OnElementChanged see the change.
            OnElementChanged(new ElementChangedEventArgs<Frame>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
        }
    }
}
