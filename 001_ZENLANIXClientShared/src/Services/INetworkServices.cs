namespace ZENLANIX.Client.Shared.Services
{
    /// <summary>
    /// Reachability kinds; NotReachable is the default value zero.
    /// </summary>
    public enum NetworkStatus
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaWiFiNetwork
    }

    public interface INetworkServices
    {
		NetworkStatus CurrentStatus { get; }

        bool IsBackendOnline(string hostName);
    }
}
