// Stand-in of Plugin.Connectivity (Xam.Plugin.Connectivity): the device's network state.
using DeviceStandIn;

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected => Device.IsConnected;
        }
    }
}
