// Stand-in for Plugin.Connectivity (not served by any registry): the phone's network state. The host
// machine's network stands for the phone's, and the app only talks to servers on this machine.
namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// The phone's network connection.
    /// </summary>
    public interface IConnectivity
    {
        /// <summary>
        /// True when the phone has a network connection.
        /// </summary>
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    /// <summary>
    /// Connectivity of the host machine, which is always on the network the app's servers are on.
    /// </summary>
    public class ConnectivityImplementation : IConnectivity
    {
        public bool IsConnected => true;
    }

    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossConnectivity
    {
        private static readonly IConnectivity current = new ConnectivityImplementation();

        public static IConnectivity Current => current;
    }
}
