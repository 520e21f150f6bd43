// Stand-in of Plugin.CurrentActivity: the device's top activity and the app's context.
using Android.App;
using Android.Content;
using DeviceStandIn;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; }
        Context AppContext { get; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new DeviceCurrentActivity();

        class DeviceCurrentActivity : ICurrentActivity
        {
            public Activity Activity => Device.CurrentActivity;
            /// <summary>
            /// Falls back to the top activity, unlike the plugin's Application.Context.
            /// </summary>
            public Context AppContext => (Context)Device.Application ?? Device.CurrentActivity;
        }
    }
}
