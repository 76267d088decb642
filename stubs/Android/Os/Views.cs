// Stands in for Mono.Android's Android.Views, Android.Widget, Android.Webkit, Android.Graphics.Color and
// Android.Resource: a view tree that holds what the app sets on it; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public override string ToString() => $"#{ToArgb():X8}";
    }

    /// <summary>An ARGB pixel buffer; Compress writes it as a PNG.</summary>
    public sealed class Bitmap : IDisposable
    {
        private readonly int[] _pixels;

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// The config argument is ignored and every bitmap holds one 32-bit ARGB int per pixel,
        /// whereas Android stores pixels according to the Config it is given.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            return new Bitmap(width, height);
        }

        public void EraseColor(Color color) => Array.Fill(_pixels, color.ToArgb());

        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            var raw = new System.IO.MemoryStream();
            using (var zlib = new System.IO.Compression.ZLibStream(raw, System.IO.Compression.CompressionLevel.Optimal, true))
            {
                for (var y = 0; y < Height; y++)
                {
                    zlib.WriteByte(0);
                    for (var x = 0; x < Width; x++)
                    {
                        var argb = _pixels[y * Width + x];
                        zlib.Write(new[] { (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb, (byte)(argb >> 24) });
                    }
                }
            }
            stream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, Width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", raw.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
            return true;
        }

        public void Dispose()
        {
        }

        private static void WriteChunk(System.IO.Stream stream, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            var crc = 0xFFFFFFFFu;
            foreach (var b in body)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            var length = new byte[4];
            var check = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(check, ~crc);
            stream.Write(length);
            stream.Write(body);
            stream.Write(check);
        }

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }

        public sealed class CompressFormat
        {
            public static readonly CompressFormat Png = new CompressFormat();
        }
    }

    /// <summary>Draws onto a bitmap: views fill it with their background colour.</summary>
    public sealed class Canvas : IDisposable
    {
        public Canvas(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal Bitmap Bitmap { get; }

        /// <summary>
        /// Overwrites every pixel, so a translucent colour replaces what is below; Android's
        /// DrawColor blends with SrcOver by default.
        /// </summary>
        public void DrawColor(Color color) => Bitmap.EraseColor(color);

        public void Dispose()
        {
        }
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ActionBarSize = 0x010102eb;
        }
    }
}

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.Device;
        public int Id { get; set; }
        public IViewParent Parent { get; internal set; }
        public float Elevation { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        internal Color? Background { get; private set; }

        public virtual void SetBackgroundColor(Color color) => Background = color;

        /// <summary>
        /// Only stores the size and calls OnSizeChanged when it changed; Android's Layout also
        /// records the position and calls OnLayout.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            var (oldWidth, oldHeight) = (Width, Height);
            (Width, Height) = (r - l, b - t);
            if (Width != oldWidth || Height != oldHeight)
            {
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Draws only this view's background, and a ViewGroup's children are never drawn here,
        /// while Android draws them after the background.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
            if (Background is Color color)
            {
                canvas.DrawColor(color);
            }
        }

        public View FindViewById(int id) => FindById(id);

        internal virtual View FindById(int id) => Id == id ? this : null;

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public virtual void AddView(View child)
        {
            // Adds without checking Parent, so a view can sit in two groups; Android throws
            // IllegalStateException when the child already has a parent.
            _children.Add(child);
            child.Parent = this;
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) =>
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);

        internal override View FindById(int id) => base.FindById(id) ?? _children.Select(c => c.FindById(id)).FirstOrDefault(v => v != null);
    }

    public class MotionEvent
    {
    }

    public enum WindowFeatures
    {
        ActionBar = 8
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
        AdjustPan = 0x20
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        Fullscreen = 0x4,
        LightStatusBar = 0x2000
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1
    }

    /// <summary>The activity's window: its features, soft input mode and status bar.</summary>
    public class Window
    {
        internal Window(Context context)
        {
            DecorView = new ViewGroup(context);
        }

        public View DecorView { get; }
        public SoftInput SoftInputMode { get; private set; }
        public Color StatusBarColor { get; private set; }
        internal WindowFeatures Features { get; private set; }

        public bool RequestFeature(WindowFeatures featureId)
        {
            // Accepts a feature at any time; Android throws AndroidRuntimeException once content
            // has been added to the window.
            Features |= featureId;
            return true;
        }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public string Hint { get; set; }
        internal Color HintTextColor { get; private set; }

        public void SetHintTextColor(Color color) => HintTextColor = color;
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        internal Color? ColorFilter { get; private set; }

        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    /// <summary>A search field; it holds the magnifier icon (android:id/search_mag_icon).</summary>
    public class SearchView : LinearLayout
    {
        public SearchView(Context context) : base(context)
        {
            AddView(new ImageView(context) { Id = Resources.GetIdentifier("android:id/search_mag_icon", null, null) });
        }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }

        public int FirstVisiblePosition { get; private set; }

        /// <summary>
        /// Jumps at once and ignores the offset; Android scrolls smoothly, so its
        /// FirstVisiblePosition changes over the following frames.
        /// </summary>
        public void SmoothScrollToPositionFromTop(int position, int offset) => FirstVisiblePosition = position;
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context)
        {
        }

        public int ContentHeight { get; internal set; }
        internal WebViewClient Client { get; private set; }
        /// <summary>The address the web view loaded itself; null while it shows the content it was given.</summary>
        public string Url { get; private set; }

        public virtual void SetWebViewClient(WebViewClient client) => Client = client;

        /// <summary>
        /// Only records the address: nothing loads and the client's OnPageFinished is never called,
        /// unlike Android's WebView, which calls it when the page finishes.
        /// </summary>
        public virtual void LoadUrl(string url) => Url = url;
    }

    public interface IWebResourceRequest
    {
        global::Android.Net.Uri Url { get; }
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;

        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }
}
