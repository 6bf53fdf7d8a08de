using System.Threading.Tasks;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Changes the signed-in user's password, given the current one.
    /// </summary>
    public class PasswordResetViewModel : PasswordFormModel
    {
        private string oldPassword;

        public PasswordResetViewModel()
        {
            UpdateCommand = new SimpleCommand(async () => await Update(), true);
        }

        public SimpleCommand UpdateCommand { get; private set; }

        public string OldPassword
        {
            get { return oldPassword; }
            set { SetProperty(ref oldPassword, value); }
        }

        public async Task Update()
        {
            if (await Change(!string.IsNullOrEmpty(OldPassword), "Please enter your email, your current password and a new password.",
                () => AuthService.Instance.UpdatePassword(Email.Trim(), OldPassword, NewPassword)))
                OldPassword = NewPassword = ConfirmPassword = null;
        }
    }
}
