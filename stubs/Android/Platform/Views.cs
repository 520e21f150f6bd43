// Stand-in of Mono.Android's Android.Views (+ Animations, InputMethods) and Android.Util: views are plain
// objects holding their state (visibility, enabled, children, listeners); nothing is drawn on a screen,
// and a view drawn onto a Canvas paints only its images.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using DeviceStandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum FocusSearchDirection { Up = 33, Down = 130, Left = 17, Right = 66 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 0x80, Fullscreen = 0x400, Secure = 0x2000, DrawsSystemBarBackgrounds = unchecked((int)0x80000000) }
    public enum WindowFeatures { NoTitle = 1, ActionBar = 8 }
    [Flags] public enum GravityFlags { NoGravity = 0, Center = 17, Top = 48, Bottom = 80, Left = 3, Right = 5, CenterHorizontal = 1, CenterVertical = 16 }

    public class ContextThemeWrapper : ContextWrapper { }

    public class View : Java.Lang.Object
    {
        ViewStates _visibility;
        internal ViewGroup ParentGroup;

        public View(Context context) { Context = context; }
        public View(Context context, Util.IAttributeSet attrs) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewGroup Parent => ParentGroup;
        public ViewStates Visibility { get => _visibility; set => _visibility = value; }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public bool Selected { get; set; }
        bool _hasFocus;
        public float Alpha { get; set; } = 1;
        public float RotationY { get; set; }
        public float ScaleX { get; set; } = 1;
        public float ScaleY { get; set; } = 1;
        public Drawable Background { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();
        public ViewOutlineProvider OutlineProvider { get; set; }
        public bool ClipToOutline { get; set; }
        public IBinder WindowToken => Device.CurrentActivity == null ? null : new Token();
        public RenderEffect RenderEffect { get; private set; }

        /// <summary>Sizes as a layout pass would give them: a fixed size, the parent's (match_parent, the screen at the
        /// root) or the content's (wrap_content: a picture's size, the children's, a text's lines).</summary>
        public int Width => Measure(true, false);
        public int Height => Measure(false, false);

        internal int Measure(bool width, bool forParent)
        {
            if (Visibility == ViewStates.Gone) return 0;
            var size = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent : width ? LayoutParameters.Width : LayoutParameters.Height;
            if (size >= 0) return size;
            if (size == ViewGroup.LayoutParams.MatchParent && !forParent)
                return ParentGroup?.Measure(width, false) ?? (width ? 1080 : 2340);
            return MeasureContent(width);
        }

        /// <summary>The size of the view's content (wrap_content).</summary>
        protected virtual int MeasureContent(bool width) => 0;

        public int Left => 0;

        EventHandler _click;
        /// <summary>Attaching a click listener makes the view clickable, as SetOnClickListener does.</summary>
        public event EventHandler Click { add { _click += value; Clickable = true; } remove => _click -= value; }
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackgroundResource(int resid) => Background = AppResources.Drawable(resid);
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetRenderEffect(RenderEffect renderEffect) => RenderEffect = renderEffect;
        public void RequestLayout() { }

        public bool RequestFocus()
        {
            if (Context is App.Activity activity && activity.ContentView != null)
                foreach (var v in activity.ContentView.Descendants().Where(v => v._hasFocus && v != this)) v.SetFocus(false);
            SetFocus(true);
            return true;
        }

        void SetFocus(bool focused)
        {
            if (_hasFocus == focused) return;
            _hasFocus = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        /// <summary>A tap on the view: runs its click listeners (what the console's click does).</summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            _click?.Invoke(this, EventArgs.Empty);
            return _click != null;
        }

        public bool HasClickListener => _click != null;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public View FindViewById(int id) => id == -1 ? null : Descendants().FirstOrDefault(v => v.Id == id);

        /// <summary>This view and every view under it, depth first.</summary>
        public IEnumerable<View> Descendants()
        {
            yield return this;
            if (this is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    foreach (var v in child.Descendants()) yield return v;
        }

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        /// <summary>Draws the view: only its images (and its children's) reach the canvas.</summary>
        public virtual void Draw(Canvas canvas)
        {
            if (Visibility != ViewStates.Visible) return;
            if (Background is ColorDrawable cd) canvas.DrawColor(cd.Color);
            OnDrawImages(canvas);
            if (this is ViewGroup group)
                foreach (var child in group.Children.ToList()) child.Draw(canvas);
        }

        protected virtual void OnDrawImages(Canvas canvas) { }

        /// <summary>Layout inflation hook: the XML attributes of this view's element ("android:text" → value).</summary>
        public virtual void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("android:visibility", out var vis))
                Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (attributes.TryGetValue("android:enabled", out var en)) Enabled = en != "false";
            if (attributes.TryGetValue("android:clickable", out var cl)) Clickable = cl == "true";
            static int Size(IReadOnlyDictionary<string, string> a, string key) =>
                !a.TryGetValue(key, out var s) ? ViewGroup.LayoutParams.WrapContent
                : s == "match_parent" || s == "fill_parent" ? ViewGroup.LayoutParams.MatchParent
                : s.EndsWith("dp") && float.TryParse(s[..^2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var dp) ? (int)(dp * 2.75f)
                : ViewGroup.LayoutParams.WrapContent;
            LayoutParameters = new ViewGroup.MarginLayoutParams(Size(attributes, "android:layout_width"), Size(attributes, "android:layout_height"));
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        class Token : Java.Lang.Object, IBinder { }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Util.IAttributeSet attrs) : base(context) { }

        public int ChildCount => Children.Count;

        protected override int MeasureContent(bool width)
        {
            var sizes = Children.ToList().Select(c => c.Measure(width, true)).DefaultIfEmpty(0);
            var stacked = this is Android.Widget.LinearLayout l && (l.Orientation == Android.Widget.Orientation.Vertical) != width;
            return stacked ? sizes.Sum() : sizes.Max();
        }
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            child.ParentGroup?.RemoveView(child);
            child.ParentGroup = this;
            child.LayoutParameters ??= new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
        }
        public void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child); }
        public virtual void RemoveView(View view) { if (Children.Remove(view)) view.ParentGroup = null; }
        public virtual void RemoveAllViews() { foreach (var c in Children) c.ParentGroup = null; Children.Clear(); }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }
    }

    /// <summary>Makes views from the app's layout files (Resources/layout/*.xml).</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;
        LayoutInflater(Context context) { _context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);
        public Context Context => _context;

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = LayoutInflation.Inflate(_context, resource);
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        int Size();
        IMenuItem GetItem(int index);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool @checked);
    }

    public class Window : Java.Lang.Object
    {
        readonly Context _context;
        View _content;
        internal Window(Context context) { _context = context; DecorView = new FrameLayoutDecor(context); }
        public View DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
        public WindowManagerFlags Flags { get; private set; }
        public GravityFlags Gravity { get; private set; }
        public Drawable BackgroundDrawable { get; private set; }

        /// <summary>The content view (the activity's or dialog's views), held under the decor view.</summary>
        public View Content
        {
            get => _content;
            set
            {
                var decor = (ViewGroup)DecorView;
                decor.RemoveAllViews();
                _content = value;
                if (value != null) decor.AddView(value);
            }
        }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public bool RequestFeature(WindowFeatures featureId) => true;
        public void SetBackgroundDrawable(Drawable drawable) => BackgroundDrawable = drawable;
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        class FrameLayoutDecor : ViewGroup { public FrameLayoutDecor(Context c) : base(c) { } }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public float ScreenBrightness { get; set; } = -1;
        public GravityFlags Gravity { get; set; }
        public int CopyFrom(WindowManagerLayoutParams o) { ScreenBrightness = o.ScreenBrightness; Gravity = o.Gravity; Width = o.Width; Height = o.Height; return 0; }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        public int Height => 2340;
    }

    public abstract class ViewOutlineProvider : Java.Lang.Object
    {
        public abstract void GetOutline(View view, Outline outline);
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public interface IOnGlobalLayoutListener { void OnGlobalLayout(); }
        readonly List<IOnGlobalLayoutListener> _listeners = new List<IOnGlobalLayoutListener>();

        /// <summary>The device lays out once: the listener runs after the current UI work.</summary>
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener)
        {
            _listeners.Add(listener);
            Device.Post(() => { if (_listeners.Contains(listener)) listener.OnGlobalLayout(); });
        }

    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
        void RemoveCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, [Android.Runtime.GeneratedEnum] Format format, int width, int height);
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>The camera's preview surface: its callbacks run once the view is on screen.</summary>
    public class SurfaceView : View
    {
        public SurfaceView(Context context) : base(context) { Holder = new SurfaceHolder(this); }
        public SurfaceView(Context context, Util.IAttributeSet attrs) : this(context) { }
        public ISurfaceHolder Holder { get; }

        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            readonly SurfaceView _view;
            readonly List<ISurfaceHolderCallback> _callbacks = new List<ISurfaceHolderCallback>();
            public SurfaceHolder(SurfaceView view) { _view = view; }
            public void AddCallback(ISurfaceHolderCallback callback)
            {
                _callbacks.Add(callback);
                Device.Post(() =>
                {
                    if (!_callbacks.Contains(callback)) return;
                    callback.SurfaceCreated(this);
                    callback.SurfaceChanged(this, Format.Rgba8888, _view.Width, _view.Height);
                });
            }
            public void RemoveCallback(ISurfaceHolderCallback callback) => _callbacks.Remove(callback);
        }
    }
}

namespace Android.Views.Animations
{
    public interface IInterpolator { float GetInterpolation(float input); }

    public class AccelerateDecelerateInterpolator : Java.Lang.Object, IInterpolator
    {
        public float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2.0) + 0.5f;
    }
}

namespace Android.Views.InputMethods
{
    [Flags] public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public static InputMethodManager FromContext(Context context) => new InputMethodManager();
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Util
{
    public interface IAttributeSet { }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.75f;
        public int WidthPixels { get; set; } = 1080;
        public float Xdpi { get; set; } = 440;
    }

    public class SparseArray : Java.Lang.Object
    {
        readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        public SparseArray() { }
        public SparseArray(int initialCapacity) { }
        public void Put(int key, Java.Lang.Object value) => _items[key] = value;
        public void Append(int key, Java.Lang.Object value) => _items[key] = value;
        public int Size() => _items.Count;
        public Java.Lang.Object ValueAt(int index) => _items.Values.ElementAt(index);
    }

}
