using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Views
{
    /// <summary>
    /// Password change form, bound to a PasswordResetViewModel.
    /// </summary>
    public class PasswordResetPage : BaseContentPage
    {
        public PasswordResetPage()
        {
            Title = "Password Reset";
            BackgroundColor = ColorResources.White;
            Content = WithBusyIndicator(new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10,
                Children =
                {
                    Field("Email", "Email"),
                    Field("Current password", "OldPassword", true),
                    Field("New password", "NewPassword", true),
                    Field("Confirm new password", "ConfirmPassword", true),
                    CommandButton("Update password", "UpdateCommand")
                }
            });
        }
    }
}
