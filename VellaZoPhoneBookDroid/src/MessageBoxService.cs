/*
 * Shows a native Android alert with a single OK button and returns a task that completes once the
 * dialog closes. MessageBoxService passes calls straight to it to implement IMessageBox.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using VellaZo.PhoneBook.Services;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Droid
{
    public class MessageBox
    {
        public static Task Show(string message, string title = null)
        {
            var result = new TaskCompletionSource<bool>();

            var builder = new AlertDialog.Builder(Forms.Context);
            builder.SetMessage(message);
            if (!string.IsNullOrEmpty(title))
                builder.SetTitle(title);
            builder.SetPositiveButton("OK", (s, e) => { });
            AlertDialog alert = builder.Create();
            // Completing on dismissal rather than on the button covers every way the dialog can
            // close, and TrySetResult ignores repeated events.
            alert.DismissEvent += (sender, args) => { result.TrySetResult(true); };
            alert.Show();

            return result.Task;
        }
    }

    public class MessageBoxService : IMessageBox
    {
        public Task Show(string message, string title = null)
        {
            return MessageBox.Show(message, title);
        }
    }
}
