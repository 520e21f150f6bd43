/*
 * Builds a device label from the manufacturer and the model joined by one space, recomputed on
 * every read.
 */
using Android.OS;

namespace CardsAndroid.Constants
{
    public class CustomDeviceInfo
    {
        static public string ClientName
        {
            get{ return Android.OS.Build.Manufacturer + " " + Build.Model;}
        }
    }
}
