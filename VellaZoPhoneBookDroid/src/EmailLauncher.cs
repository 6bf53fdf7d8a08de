/*
 * Opens an email app from the shared Forms context and reports any launch failure to the user as
 * an alert on the current page.
 */
using Android.Content;
using VellaZo.PhoneBook.Services;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Droid
{
    public class EmailLauncher : IEmailLauncher
    {
        public void LaunchEmail()
        {
            try
            {
                // Prefers the stock email package; when it is not installed, falls back to any app
                // in the email category.
                Intent nativeEmail = Forms.Context.PackageManager.GetLaunchIntentForPackage("com.android.email");
                if (nativeEmail == null)
                {
                    // If no installed activity matches this action and category, StartActivity
                    // throws, and the catch below reports it.
                    Intent emailAppIntent = new Intent(Intent.ActionMain);
                    emailAppIntent.AddCategory(Intent.CategoryAppEmail);
                    Forms.Context.StartActivity(emailAppIntent);
                }
                else
                {
                    Forms.Context.StartActivity(nativeEmail);
                }
            }
            catch (System.Exception ex)
            {
                // The returned alert task is not awaited, so LaunchEmail returns before the user
                // dismisses the alert.
                App.Instance.CurrentPage.DisplayAlert("Problem", "Email not supported!\r\n" + ex.Message, "OK");
            }
        }
    }
}
