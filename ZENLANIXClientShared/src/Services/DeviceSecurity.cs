using System;
using System.Diagnostics;
using System.Text;

using Xamarin.Forms;

using Android.Util;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using System.Threading.Tasks;
using KeyguardManager = Android.App.KeyguardManager;
using Newtonsoft.Json;
using ZENLANIX.Client.Shared;

namespace ZENLANIX.Client.Shared.Services
{
    public class DeviceSecurity : IDeviceSecurity
    {
        private ScreenStateReceiver screenStateReceiver;
        IDeviceFolders folders;
        private bool isAuthenticated;
        private TimeSpan loginTimeout = TimeSpan.FromSeconds(30);
        private TaskCompletionSource<bool> pinTCS;

        public DeviceSecurity()
        {
            screenStateReceiver = new ScreenStateReceiver(this);
            screenStateReceiver.Listen = true;
            folders = DependencyService.Get<IDeviceFolders>();
        }

        public string DeviceID
        {
            get
            {
                return Settings.Secure.GetString(Forms.Context.ContentResolver, Settings.Secure.AndroidId);
            }
        }

        public bool HasOSPin
        {
            get
            {
                try
                {
                    KeyguardManager manager = (KeyguardManager)Android.App.Application.Context.GetSystemService(Android.App.Application.KeyguardService);
                    return manager.IsKeyguardSecure;
                }
                catch (Exception ex)
                {
#if DEBUG
                    if (Debugger.IsAttached)
                        Debugger.Break();
#endif
                    return false;
                }
            }
        }

        public event EventHandler IsAuthenticatedChanged;

        public bool IsAuthenticated
        {
            get 
            {
                if (isAuthenticated && !HasOSPin) 
                {
                    var li = LoginInfo;
                    if (!li.LastLogin.HasValue || li.LastLogin.Value < System.DateTime.Now - loginTimeout)
                    {
                        isAuthenticated = false;
                    }
                }

                return isAuthenticated;
            }
            set
            {
                if (value == IsAuthenticated)
                    return;

                isAuthenticated = value;          
                var li = LoginInfo;
                li.LastLogin = System.DateTime.Now;
                LoginInfo = li;

                if (IsAuthenticatedChanged != null)
                    IsAuthenticatedChanged(this, EventArgs.Empty);

                if (!value)
                    GlobalSharedData.ClearCache();
            }
        }


        public void OnAuthenticated(Action action)
        {
            IsAuthenticatedChanged += (sender, e) =>
            {
                if (isAuthenticated)
                    action();
            };
        }

        public Task<bool> ShowPin()
        {
            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Lollipop)
            {
                return Task.FromResult(false);
            }
            if (pinTCS != null)
            {
                return pinTCS.Task;
            }

            try
            {
                KeyguardManager manager = (KeyguardManager)Android.App.Application.Context.GetSystemService(Android.App.Application.KeyguardService);
                Intent intent = manager.CreateConfirmDeviceCredentialIntent(null, null);
                if (intent == null)
                {
                    return Task.FromResult(false);
                }
                pinTCS = new TaskCompletionSource<bool>();
                Android.App.Activity activity = (Android.App.Activity)Forms.Context;
                activity.StartActivityForResult(intent, RequestCodes.PinRequestId);
                return pinTCS.Task.ContinueWith(x =>
                    {
                        isAuthenticated = x.Result;
                        return x.Result;
                    });
            }
            catch (Exception)
            {
                pinTCS = null;
                return Task.FromResult(false);
            }
        }

        public void CompletePinTask(bool confirmed)
        {
            if (pinTCS != null)
                pinTCS.TrySetResult(confirmed);
            pinTCS = null;
        }


        class ScreenStateReceiver : BroadcastReceiver
        {
            DeviceSecurity owner;
            IntentFilter filter;
            bool listening;

            public ScreenStateReceiver(DeviceSecurity owner)
            {
                this.owner = owner;
                filter = new IntentFilter();
                filter.AddAction(Intent.ActionScreenOff);
                filter.AddAction(Intent.ActionScreenOn);
            }

            public bool Listen
            {
                get
                {
                    return listening;
                }

                set
                {
                    if (value == Listen)
                        return;

                    if (value)
                        Android.App.Application.Context.RegisterReceiver(this, filter);
                    else
                        Android.App.Application.Context.UnregisterReceiver(this);

                    listening = value;
                }
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action != Intent.ActionScreenOff && intent.Action != Intent.ActionScreenOn)
                    return;

                owner.isAuthenticated = false;
            }
        }

        struct UserLoginInfo
        {
            [JsonIgnore]
            public bool Initialized
            {
                get;
                set;
            }


            public DateTime? LastLogin
            {
                get;
                set;
            }
        }

        UserLoginInfo loginInfo;

        UserLoginInfo LoginInfo
        {
            get
            {
                if (!loginInfo.Initialized)
                {
                    loginInfo = FileSystem.GetJson<UserLoginInfo>(folders.AppData, LoginInfoFile, FileFlags.Read);
                    loginInfo.Initialized = true;
                }
                return loginInfo;
            }
            set
            {
                loginInfo = value;
                loginInfo.Initialized = true;
                FileSystem.SetJson<UserLoginInfo>(folders.AppData, LoginInfoFile, loginInfo, FileFlags.Write);
            }
        }

        const string LoginInfoFile = "user_info.json";
    }
}
