// Stand-in for Android (Mono.Android): Java.*, Android.App/Content/OS/Provider/Net/Util — only the members the project calls; state lives in AndroidStandIn.Host.
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidStandIn;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    public class IOException : System.IO.IOException { public IOException(string message) : base(message) { } }
}

namespace Java.Net
{
    public class InetAddress : Java.Lang.Object
    {
        public string HostName { get; private set; }
        public string HostAddress { get; private set; }

        // A real name lookup; with the device's network off there is none.
        public static InetAddress GetByName(string host)
        {
            if (Host.Network == HostNetwork.None)
                throw new Java.IO.IOException("Unable to resolve host \"" + host + "\": no network");
            var address = System.Net.Dns.GetHostAddresses(host).First();
            return new InetAddress { HostName = host, HostAddress = address.ToString() };
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { public bool AllMembers; public bool Conditional; }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29 }

    public static class Build
    {
        public static class VERSION { public static BuildVersionCodes SdkInt => BuildVersionCodes.Q; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 3f;
        public int DensityDpi { get; set; } = 480;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? Host.AndroidId : null;
        }
    }
}

namespace Android.Net
{
    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        public ConnectivityType Type { get; internal set; }
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : "MOBILE";
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        // Null when the device has no network, as on Android.
        public NetworkInfo ActiveNetworkInfo => Host.Network == HostNetwork.None ? null
            : new NetworkInfo { Type = Host.Network == HostNetwork.WiFi ? ConnectivityType.Wifi : ConnectivityType.Mobile };
    }

    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Content.PM
{
    [Flags] public enum PackageInfoFlags { Activities = 1 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024, KeyboardHidden = 32 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Exception { public NameNotFoundException(string name) : base(name) { } }

        // An intent only for the packages the device has installed (Host.InstalledPackages).
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!Host.InstalledPackages.Contains(packageName))
                return null;
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            intent.Package = packageName;
            return intent.AddFlags(ActivityFlags.NewTask);
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName == AppResources.PackageName)
                return new PackageInfo { PackageName = packageName, VersionName = AppResources.VersionName, VersionCode = AppResources.VersionCode };
            if (Host.InstalledPackages.Contains(packageName))
                return new PackageInfo { PackageName = packageName, VersionName = "1.0", VersionCode = 1 };
            throw new NameNotFoundException(packageName);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Android.Graphics.Color GetColor(int id) => AppResources.GetColor(id);
        // "package:type/name" or name with defType; 0 when the name is unknown.
        public int GetIdentifier(string name, string defType, string defPackage) => AppResources.GetIdentifier(name, defType, defPackage);
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, ClearTask = 0x8000 }

    public class ContentResolver : Java.Lang.Object { }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ClipData : Java.Lang.Object
    {
        public string Label { get; private set; }
        public string Text { get; private set; }
        public static ClipData NewPlainText(string label, string text) => new ClipData { Label = label, Text = text };
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryAppEmail = "android.intent.category.APP_EMAIL";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Package { get; set; }
        public Type ComponentType { get; }
        public ActivityFlags Flags { get; set; }
        public List<string> Categories { get; } = new List<string>();
        public IReadOnlyDictionary<string, object> Extras => extras;

        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }
        public Intent PutExtra(string name, long value) { extras[name] = value; return this; }
        public bool HasExtra(string name) => extras.ContainsKey(name);
        public long GetLongExtra(string name, long defaultValue) => extras.TryGetValue(name, out var v) && v is long l ? l : defaultValue;

        public override string ToString() =>
            string.Join(" ", new[] { Action, Package, Data?.ToString(), ComponentType?.Name, string.Join(",", Categories) }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new List<string>();
        public void AddAction(string action) { Actions.Add(action); }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string KeyguardService = "keyguard";
        public const string ConnectivityService = "connectivity";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual string PackageName => AppResources.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();
        public virtual Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case KeyguardService: return new Android.App.KeyguardManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case LayoutInflaterService: return Android.Views.LayoutInflater.From(this);
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) { Host.RecordIntent(intent); }

        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.Receivers[receiver] = filter; return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) { Host.Receivers.Remove(receiver); }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.OS;

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    /// <summary>The application context (never an Activity).</summary>
    public class Application : Context
    {
        public static Android.Content.Context Context => Host.ApplicationContext;
    }

    public class Activity : Context
    {
        public Intent Intent { get; set; }
        public Android.Views.LayoutInflater LayoutInflater => Android.Views.LayoutInflater.From(this);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() { Host.Write("back: leaves the app"); }
        public virtual void OnUserInteraction() { }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Host.RecordIntent(intent);
            Host.PendingResults.Add(requestCode);
        }

        internal void PerformCreate(Bundle bundle) { OnCreate(bundle); OnStart(); OnResume(); }
        internal void PerformNewIntent(Intent intent) { OnNewIntent(intent); }
        internal void PerformActivityResult(int requestCode, Result result, Intent data) { OnActivityResult(requestCode, result, data); }
    }

    public class KeyguardManager : Java.Lang.Object
    {
        public bool IsKeyguardSecure => Host.OsPin;

        // Null when the device has no secure lock, as on Android.
        public Intent CreateConfirmDeviceCredentialIntent(string title, string description) =>
            Host.OsPin ? new Intent("android.app.action.CONFIRM_DEVICE_CREDENTIAL") : null;
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string Title, Message;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();

        public event EventHandler DismissEvent;

        public void Show() { Host.OpenDialog(this); }

        public void Dismiss()
        {
            if (Host.CloseDialog(this))
                DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        internal void Press(string text)
        {
            var button = Buttons.FirstOrDefault(b => b.Text == text);
            if (button.Text == null)
                throw new ArgumentException("No button \"" + text + "\" on the dialog");
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { dialog.Title = title; return this; }
            public Builder SetMessage(string message) { dialog.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Buttons.Add((text, -2, handler)); return this; }
            public AlertDialog Create() => dialog;
        }
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R), with their values on a device.</summary>
    public static class Resource
    {
        public static class Color { public const int White = 17170443; public const int Black = 17170444; public const int Transparent = 17170445; }
        public static class Attribute { public const int StateEnabled = 16842910; public const int StateChecked = 16842912; }
    }
}
