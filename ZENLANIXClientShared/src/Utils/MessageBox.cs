using System.Threading.Tasks;
using VellaZo.PhoneBook.Services;
using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Utils
{
    public static class MessageBox
    {
        /// <summary>
        /// Shows the device's message dialog; completes when it is dismissed.
        /// </summary>
        public static Task ShowDialog(string message, string title = null)
        {
            return DependencyService.Get<IMessageBox>().Show(message, title);
        }
    }
}
