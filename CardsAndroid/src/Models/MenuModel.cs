/*
 * Holds a menu entry's name, image id, color state list and click handler.
 */
using Android.Content;
using Android.Content.Res;
using System;

namespace CardsAndroid.Models
{
    public class MenuModel
    {
        public string MenuName { get; set; }
        public int Image { get; set; }
        public ColorStateList Color { get; set; }

        public EventHandler OnClick;
    }
}
