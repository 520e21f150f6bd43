// Stand-in of Mono.Android's Android.Widget, Android.Text (+ Method, Style) and Android.Webkit: widgets
// hold their text, checked state, images and listeners; a toast is a printed line.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using DeviceStandIn;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        string _text = "";
        public TextView(Context context) : base(context) { }
        /// <summary>
        /// The attribute set is ignored. Android reads XML attributes from it in this constructor,
        /// while here they only arrive through ApplyXmlAttributes.
        /// </summary>
        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public string Text
        {
            get => _text;
            set
            {
                var before = _text;
                _text = value ?? "";
                TextFormatted = null;
                OnTextChanged(before);
            }
        }

        Java.Lang.ICharSequence _formatted;
        public Java.Lang.ICharSequence TextFormatted
        {
            get => _formatted;
            set
            {
                // A null leaves the old text in place and raises no events. Android's
                // setText(null) clears the text to an empty string.
                if (value == null) { _formatted = null; return; }
                var before = _text;
                _text = value.ToString();
                _formatted = value;
                OnTextChanged(before);
            }
        }

        public string Hint { get; set; }
        public Typeface Typeface { get; private set; }
        public Color TextColor { get; private set; } = Color.Black;
        public IMovementMethod MovementMethod { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        void OnTextChanged(string before)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
            // The editable is a new span-less copy of the text, so changing it does not change the
            // view. In Android the editable is the view's own buffer.
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannableString(_text)));
        }


        /// <summary>
        /// Uses fixed sizes instead of font metrics: 24 px per character of the longest line,
        /// capped at 1080, and 50 px per line up to MaxLines.
        /// </summary>
        protected override int MeasureContent(bool width)
        {
            var lines = _text.Split('\n');
            return width ? Math.Min(1080, 24 * lines.Max(l => l.Length)) : Math.Min(MaxLines, lines.Length) * 50;
        }
        /// <summary>
        /// The style argument is ignored. Android applies bold or italic from it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public void SetTextColor(Color color) => TextColor = color;
        /// <summary>
        /// Keeps only the default colour, so state colours such as pressed or disabled are lost.
        /// </summary>
        public void SetTextColor(Content.Res.ColorStateList colors) => TextColor = colors.DefaultColor;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// Android's setHeight fixes the view's minimum and maximum height. This stub instead
        /// replaces the layout parameters, keeping their width.
        /// </summary>
        public void SetHeight(int pixels) => LayoutParameters = new ViewGroup.LayoutParams(LayoutParameters?.Width ?? ViewGroup.LayoutParams.WrapContent, pixels);
        public int Length() => _text.Length;

        /// <summary>A tap on a text with clickable spans and no click listener taps its first span.</summary>
        public override bool PerformClick()
        {
            // Android fires a span only on a touch handled by LinkMovementMethod. Here
            // MovementMethod is never checked, and the click itself fires the first clickable
            // span.
            if (!HasClickListener && Enabled && _formatted is SpannableString s)
            {
                var span = s.Spans.Select(x => x.What).OfType<Text.Style.ClickableSpan>().FirstOrDefault();
                if (span != null) { span.OnClick(this); return true; }
            }
            return base.PerformClick();
        }

        /// <summary>A tap on the given words of a text: the clickable span under them gets the click.</summary>
        public void TapSpanOver(string words)
        {
            var at = _text.IndexOf(words, StringComparison.OrdinalIgnoreCase);
            var span = (_formatted as SpannableString)?.Spans.FirstOrDefault(x => x.What is Text.Style.ClickableSpan && x.Start <= at && at < x.End).What;
            ((span as Text.Style.ClickableSpan) ?? throw new Exception($"no link over \"{words}\"")).OnClick(this);
        }

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (attributes.TryGetValue("android:text", out var text)) _text = AppResources.Text(text);
            if (attributes.TryGetValue("android:hint", out var hint)) Hint = AppResources.Text(hint);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context) { }
        public int SelectionStart { get; private set; }
        /// <summary>
        /// Android throws for an index below zero or past the length. This stub clamps a large
        /// index to the length and keeps a negative one.
        /// </summary>
        public void SetSelection(int index) => SelectionStart = Math.Min(index, Length());
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class CompoundButton : Button
    {
        bool _checked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle() => Checked = !Checked;

        /// <summary>
        /// Returns true even with no click listener. Android returns whether a listener handled the
        /// click.
        /// </summary>
        public override bool PerformClick()
        {
            if (!Enabled) return false;
            Toggle();
            base.PerformClick();
            return true;
        }

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (attributes.TryGetValue("android:checked", out var c)) _checked = c == "true";
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }
        public Drawable Drawable { get; private set; }
        public int ImageResource { get; private set; }
        public void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(Context?.Resources, bm); ImageResource = 0; }
        public void SetImageResource(int resId) { Drawable = AppResources.Drawable(resId); ImageResource = resId; }

        /// <summary>
        /// Only bitmap drawables are measured; any other drawable gives 0. Android uses the
        /// drawable's intrinsic size.
        /// </summary>
        protected override int MeasureContent(bool width) =>
            Drawable is BitmapDrawable bd && bd.Bitmap != null ? (width ? bd.Bitmap.Width : bd.Bitmap.Height) : 0;

        /// <summary>Paints its bitmap centred on the canvas, fitted into the view's size.</summary>
        protected override void OnDrawImages(Canvas canvas)
        {
            if (!(Drawable is BitmapDrawable bd) || bd.Bitmap == null) return;
            float w = Math.Min(Width, canvas.Width), h = Math.Min(Height, canvas.Height);
            float scale = Math.Min(w / bd.Bitmap.Width, h / bd.Bitmap.Height);
            float dw = bd.Bitmap.Width * scale, dh = bd.Bitmap.Height * scale;
            canvas.DrawBitmap(bd.Bitmap, new RectF((canvas.Width - dw) / 2, (canvas.Height - dh) / 2, (canvas.Width + dw) / 2, (canvas.Height + dh) / 2));
        }

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (attributes.TryGetValue("android:src", out var src) || attributes.TryGetValue("app:srcCompat", out src))
                ImageResource = AppResources.IdOfReference(src);
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public Drawable IndeterminateDrawable { get; set; } = new ColorDrawable(Color.Black);
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
        public Orientation Orientation { get; set; }

        public override void ApplyXmlAttributes(IReadOnlyDictionary<string, string> attributes)
        {
            base.ApplyXmlAttributes(attributes);
            if (attributes.TryGetValue("android:orientation", out var o)) Orientation = o == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
        /// <summary>
        /// Scrolls nothing.
        /// </summary>
        public bool FullScroll(FocusSearchDirection direction) => true;
    }

    /// <summary>A toast: one printed line "[toast] text".</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) { _text = text; }
        /// <summary>
        /// The duration is ignored.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) =>
            context != null ? new Toast(text) : throw new NullReferenceException("Toast.makeText needs a context");
        public void Show() => Device.Print("[toast] " + _text);
    }
}

namespace Android.Text
{
    [Flags] public enum SpanTypes { ExclusiveExclusive = 33, ExclusiveInclusive = 34, InclusiveExclusive = 17, InclusiveInclusive = 18 }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        readonly string _text;
        internal readonly List<(Java.Lang.Object What, int Start, int End)> Spans = new List<(Java.Lang.Object, int, int)>();
        public SpannableString(string source) { _text = source ?? ""; }
        /// <summary>
        /// The flags are ignored and the range is not checked. Android throws
        /// IndexOutOfBoundsException for a span outside the text.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) => Spans.Add((what, start, end));
        public int Length() => _text.Length;
        public override string ToString() => _text;
        public IEnumerator<char> GetEnumerator() => _text.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _text.GetEnumerator();
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text) { Text = text; }
        public IEnumerable<char> Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(SpannableString editable) { Editable = editable; }
        public SpannableString Editable { get; }
    }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            readonly string _name;
            TruncateAt(string name) { _name = name; }
            public static TruncateAt End { get; } = new TruncateAt("END");
            public static TruncateAt Middle { get; } = new TruncateAt("MIDDLE");
            public override string ToString() => _name;
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color) { ForegroundColor = color; }
        public Color ForegroundColor { get; }
    }

    public class UnderlineSpan : Java.Lang.Object { }

    public abstract class ClickableSpan : Java.Lang.Object
    {
        public abstract void OnClick(View widget);
    }

}

namespace Android.Webkit
{
    public enum CacheModes { Default = -1, NoCache = 2 }

    /// <summary>A web view: holds what it was asked to load (nothing is fetched or shown).</summary>
    public class WebView : ViewGroup
    {
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context) { }
        public WebSettings Settings { get; } = new WebSettings();
        public WebViewClient Client { get; private set; }
        public string Url { get; private set; }
        public int InitialScale { get; private set; }
        public void SetWebViewClient(WebViewClient client) => Client = client;
        public void LoadUrl(string url) => Url = url;
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) => Url = baseUrl ?? "data:" + mimeType;
        public void SetInitialScale(int scaleInPercent) => InitialScale = scaleInPercent;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public CacheModes CacheMode { get; set; }
    }

    public class WebViewClient : Java.Lang.Object { }

    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object value); }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();
        /// <summary>
        /// Removes nothing and never calls the callback. Android clears the cookies and reports the
        /// result through the callback.
        /// </summary>
        public void RemoveAllCookies(IValueCallback callback) { }
    }

    public class CookieSyncManager : Java.Lang.Object
    {
        public static CookieSyncManager CreateInstance(Context context) => new CookieSyncManager();
    }
}
