using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Changes the signed-in user's password, given the current one.
    /// </summary>
    public class PasswordResetViewModel : ViewModel
    {
        private string email = SharedData.UserEmail;
        private string oldPassword;
        private string newPassword;
        private string confirmPassword;

        public PasswordResetViewModel()
        {
            UpdateCommand = new SimpleCommand(async () => await Update(), true);
        }

        public SimpleCommand UpdateCommand { get; private set; }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        public string OldPassword
        {
            get { return oldPassword; }
            set { SetProperty(ref oldPassword, value); }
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

        public async Task Update()
        {
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(OldPassword) || string.IsNullOrEmpty(NewPassword))
            {
                await MessageBox.ShowDialog("Please enter your email, your current password and a new password.", "Problem");
                return;
            }
            if (NewPassword != ConfirmPassword)
            {
                await MessageBox.ShowDialog("New Password and Confirm Password are different!", "Problem");
                return;
            }

            IsBusy = true;
            var result = await AuthService.Instance.UpdatePassword(Email.Trim(), OldPassword, NewPassword);
            IsBusy = false;

            if (result.Payload)
            {
                OldPassword = NewPassword = ConfirmPassword = null;
                await MessageBox.ShowDialog("Your password has been updated.", "Password Reset");
            }
            else
            {
                await MessageBox.ShowDialog("Failed to update password.\r\n" + result.Error, "Problem");
            }
        }
    }
}
