// Stand-in for Google Cloud Messaging (Android.Gms.Gcm): a device service that hands out one instance id and token per device.
using System;
using Android.Content;
using Android.OS;
using AndroidStandIn;

namespace Android.Gms.Gcm
{
    public class GoogleCloudMessaging : Java.Lang.Object
    {
        public const string InstanceIdScope = "GCM";
    }
}

namespace Android.Gms.Gcm.Iid
{
    public class InstanceID : Java.Lang.Object
    {
        InstanceID() { }

        public static InstanceID GetInstance(Context context) => new InstanceID();

        /// <summary>The device's instance id (kept with the device, like its ANDROID_ID).</summary>
        public string Id => "iid-" + Host.AndroidId;

        /// <summary>A token for this device and sender; needs the network, as on a device.</summary>
        public string GetToken(string authorizedEntity, string scope, Bundle extras)
        {
            if (Host.Network == HostNetwork.None)
                throw new Java.IO.IOException("SERVICE_NOT_AVAILABLE");
            var token = "gcm-" + Host.AndroidId + "-" + authorizedEntity + "-" + scope;
            Host.Write("gcm: token for " + authorizedEntity);
            return token;
        }
    }
}
