using System.Threading.Tasks;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Utils;

namespace ZENLANIX.Client.Shared.ViewModels
{
    /// <summary>
    /// Signs in with email and password; WaitForLogin completes once the server accepts them.
    /// </summary>
    public class LoginViewModel : ViewModel
    {
        private readonly TaskCompletionSource<bool> loggedIn = new TaskCompletionSource<bool>();
        private string email = SharedData.UserEmail;
        private string password;

        public LoginViewModel()
        {
            LoginCommand = new SimpleCommand(async () => await Login(), true);
        }

        public Task WaitForLogin
        {
            get { return loggedIn.Task; }
        }

        public SimpleCommand LoginCommand { get; private set; }

        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public async Task Login()
        {
            if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrEmpty(Password))
            {
                await MessageBox.ShowDialog("Please enter your email and password.", "Problem");
                return;
            }

            IsBusy = true;
            var result = await AuthService.Instance.CheckPassword(Email.Trim(), Password);
            IsBusy = false;

            if (result.Payload == LoginResult.Success)
                loggedIn.TrySetResult(true);
            else
                await MessageBox.ShowDialog("Sign in failed.\r\n" + (result.Error ?? "The email or password is incorrect."), "Problem");
        }
    }
}
