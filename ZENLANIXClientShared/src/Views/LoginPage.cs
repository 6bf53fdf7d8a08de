using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Views
{
    /// <summary>
    /// Email and password sign-in, bound to a LoginViewModel.
    /// </summary>
    public class LoginPage : BaseContentPage
    {
        public LoginPage()
        {
            Title = "Sign in";
            BackgroundColor = ColorResources.White;
            var email = Field("Email", "Email");
            email.Keyboard = Keyboard.Email;
            Content = WithBusyIndicator(new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10,
                Children = { email, Field("Password", "Password", true), CommandButton("Sign in", "LoginCommand") }
            });
        }
    }
}
