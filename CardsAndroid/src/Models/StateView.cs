/*
 * Records a view's focusable, enabled, clickable and long-clickable flags and its text. A new
 * instance is clickable and has empty text.
 */
namespace CardsAndroid.Models
{
    public class StateView
    {
        public bool Focusable { get; set; }
        public string Text { get; set; } = string.Empty;
        public bool Enabled { get; set; }
        public bool Clickable { get; set; } = true;

        public bool LongClickable { get; set; }
    }
}
