using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Android.OS;
using VellaZo.PhoneBook.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XLabs.Ioc;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Email;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Services;
using ZENLANIX.Client.Shared.Utils;

namespace VellaZo.PhoneBook.Droid
{
    /// <summary>
    /// The start: registers the device's services and loads the app. Started from an alert
    /// notification, the alert's ID comes in the intent.
    /// </summary>
    [Activity(Label = "Graham", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            Forms.Init(this, bundle);
            DependencyService.Register<IDeviceFolders, DeviceFolders>();
            DependencyService.Register<IDeviceSecurity, DeviceSecurity>();
            DependencyService.Register<INetworkServices, NetworkServices>();
            DependencyService.Register<IVersionProvider, VersionProvider>();
            DependencyService.Register<IPlatformVersionProvider, PlatformVersionProvider>();
            DependencyService.Register<ISaveAndLoad, SaveAndLoad>();
            DependencyService.Register<IMessageBox, MessageBoxService>();
            DependencyService.Register<IEmailLauncher, EmailLauncher>();
            DependencyService.Register<IAnalyticsService, AnalyticsService>();
            Resolver.SetResolver(new SimpleContainer()
                .Register<IEmailService>(new EmailService())
                .Register<IPhoneService>(new PhoneService())
                .Register<IAppService>(new AppService())
                .GetResolver());

            LoadApplication(new App());

            App.Instance.LastNotifiedAlert = AlertIdOf(Intent);
            DependencyService.Get<IDeviceSecurity>().OnAuthenticated(() => RegisterForAlerts().Ignore());
        }

        /// <summary>
        /// An alert notification tapped while the app runs.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            var alertId = AlertIdOf(intent);
            if (alertId.HasValue)
                App.Instance.NotifyNewAlert(alertId.Value);
        }

        /// <summary>
        /// Every touch and key: the inactivity lock counts idle time from the last one.
        /// </summary>
        public override void OnUserInteraction()
        {
            base.OnUserInteraction();
            InactivityHandler.LastActive = DateTime.Now;
        }

        /// <summary>
        /// The OS's confirm-credential screen has answered.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == RequestCodes.PinRequestId)
                ((DeviceSecurity)DependencyService.Get<IDeviceSecurity>()).CompletePinTask(resultCode == Result.Ok);
        }

        private static long? AlertIdOf(Intent intent)
        {
            var alertId = intent == null ? 0 : intent.GetLongExtra(Config.ExtraKeys_AlertId, 0);
            return alertId > 0 ? alertId : (long?)null;
        }

        /// <summary>
        /// Registers the device for alert notifications with its push token, getting one first if
        /// none is kept.
        /// </summary>
        private async Task RegisterForAlerts()
        {
            var tokenInfo = Config.GcmDeviceTokenInfo;
            if (tokenInfo == null)
            {
                var instanceId = InstanceID.GetInstance(this);
                var token = await Task.Run(() => instanceId.GetToken(Config.GcmSenderId, GoogleCloudMessaging.InstanceIdScope, null));
                tokenInfo = new GCMTokenInfo { InstanceId = instanceId.Id, TokenId = token };
                Config.GcmDeviceTokenInfo = tokenInfo;
            }
            await App.Instance.Svc.RegisterDevice(Config.UniqueDeviceID, tokenInfo.TokenId, NotificationPlatform.Gcm);
        }
    }
}
