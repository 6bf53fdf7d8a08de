namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Reachability kinds; NotReachable is the default value zero.
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork,

        None = NotReachable,
        WiFi = ReachableViaWiFiNetwork,
        /// <summary>
        /// WiFi is always accepted, so requiring the carrier network as well lets any connection through.
        /// </summary>
        Any = ReachableViaCarrierDataNetwork
    }

    public interface INetworkServices
    {
		NetworkStatus CurrentStatus { get; }

        bool IsBackendOnline(string hostName);
    }
}
