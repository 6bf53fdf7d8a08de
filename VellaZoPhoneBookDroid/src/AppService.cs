using System;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Droid
{
    public class AppService : IAppService
    {
        /// <summary>
        /// Opens the app's Android package when it is installed, else its install page.
        /// </summary>
        public void LaunchApp(AppDetailViewModel app)
        {
            var intent = string.IsNullOrEmpty(app.AndroidPackageName) ? null : Forms.Context.PackageManager.GetLaunchIntentForPackage(app.AndroidPackageName);
            if (intent != null)
                Forms.Context.StartActivity(intent);
            else
                Device.OpenUri(new Uri(app.InstallUrlAndroid));
        }
    }
}
