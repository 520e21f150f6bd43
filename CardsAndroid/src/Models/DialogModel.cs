/*
 * Holds a dialog entry's name, image id and click handler.
 */
using Android.Content;
using System;

namespace CardsAndroid.Models
{
    public class DialogModel
    {
        public string MenuName { get; set; }
        public int Image { get; set; }
        public EventHandler OnClick;
    }
}
