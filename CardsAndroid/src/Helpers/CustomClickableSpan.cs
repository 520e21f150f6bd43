using System;
using Android.Content;
using Android.Text;
using Android.Text.Style;
using Android.Views;

namespace CardsAndroid.Helpers
{
    /// <summary>
    /// A tappable, underlined part of a text that runs ActionOnClick when tapped.
    /// </summary>
    public class CustomClickableSpan : ClickableSpan
    {
        public Action ActionOnClick { get; set; }

        public override void OnClick(View widget)
        {
            ActionOnClick?.Invoke();
        }

        /// <summary>
        /// Marks the first occurrence of spanText in the text; a text without it is left as it is.
        /// </summary>
        public void UnderlineAndClickableSpan(Context context, SpannableString spannableString, string spanText)
        {
            var start = spannableString.ToString().IndexOf(spanText, StringComparison.Ordinal);

            if (string.IsNullOrEmpty(spanText) || start < 0)
            {
                return;
            }

            spannableString.SetSpan(this, start, start + spanText.Length, SpanTypes.ExclusiveExclusive);
            spannableString.SetSpan(new UnderlineSpan(), start, start + spanText.Length, SpanTypes.ExclusiveExclusive);
        }
    }
}
