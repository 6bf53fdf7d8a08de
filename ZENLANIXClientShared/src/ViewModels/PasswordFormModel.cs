using System;
using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Base of the password forms: the email, a new password and its confirmation.
    /// </summary>
    public abstract class PasswordFormModel : ViewModel
    {
        private string email = SharedData.UserEmail;
        private string newPassword;
        private string confirmPassword;

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set { SetProperty(ref newPassword, value); }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { SetProperty(ref confirmPassword, value); }
        }

        /// <summary>
        /// Sends the change unless the form is incomplete or the confirmation differs, and shows
        /// the outcome; true when the server took it.
        /// </summary>
        protected async Task<bool> Change(bool complete, string incomplete, Func<Task<ApiResponse<bool>>> send)
        {
            if (!complete || string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(NewPassword))
            {
                await MessageBox.ShowDialog(incomplete, "Problem");
                return false;
            }
            if (NewPassword != ConfirmPassword)
            {
                await MessageBox.ShowDialog("New Password and Confirm Password are different!", "Problem");
                return false;
            }

            IsBusy = true;
            var result = await send();
            IsBusy = false;

            if (result.Payload)
                await MessageBox.ShowDialog("Your password has been updated.", "Password Reset");
            else
                await MessageBox.ShowDialog("Failed to update password.\r\n" + result.Error, "Problem");
            return result.Payload;
        }
    }
}
