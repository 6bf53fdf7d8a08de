using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.Net;
using Java.Net;


namespace ZENLANIX.Client.Shared.Services
{
    public class NetworkServices : INetworkServices
    {

        public NetworkStatus CurrentStatus
        {
            get
            {
                try
                {
                    ConnectivityManager mgr = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);

                    NetworkInfo info = mgr.ActiveNetworkInfo;

                    if (info.IsConnectedOrConnecting)
                        return info.Type == ConnectivityType.Wifi ? NetworkStatus.ReachableViaWiFiNetwork : NetworkStatus.ReachableViaCarrierDataNetwork;

                    return NetworkStatus.NotReachable;
                }
                catch (Exception ex)
                {
                #if DEBUG
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                #endif
                    return NetworkStatus.NotReachable;
                }
            }
        }

        public bool IsBackendOnline(string hostName)
        {
            try
            {
                return Task.Run(() => InetAddress.GetByName(hostName) != null).Result;
            }
            catch (Exception ex)
            {
#if DEBUG
                if (System.Diagnostics.Debugger.IsAttached)
                    System.Diagnostics.Debugger.Break();
#endif
                return false;
            }
        }
    }
}
