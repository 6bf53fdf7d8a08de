using Xamarin.Forms;

namespace ZENLANIX.Client.Shared.Views
{
    /// <summary>
    /// Password reset by security questions, bound to a PasswordResetWithQuestionsModel: a text
    /// box for each STRING question and a date picker for each DATE question.
    /// </summary>
    public class PasswordResetWithQuestionsPage : BaseContentPage
    {
        public PasswordResetWithQuestionsPage()
        {
            Title = "Password Reset";
            BackgroundColor = ColorResources.White;

            var questions = new StackLayout();
            BindableLayout.SetItemTemplate(questions, new DataTemplate(() =>
            {
                var question = new Label();
                question.SetBinding(Label.TextProperty, "Question");
                var text = new Entry();
                text.SetBinding(Entry.TextProperty, "Text");
                text.SetBinding(IsVisibleProperty, "IsText");
                var date = new DatePicker();
                date.SetBinding(DatePicker.DateProperty, "Date");
                date.SetBinding(IsVisibleProperty, "IsDate");
                return new StackLayout { Children = { question, text, date } };
            }));
            questions.SetBinding(BindableLayout.ItemsSourceProperty, "Questions");

            Content = WithBusyIndicator(new StackLayout
            {
                Padding = new Thickness(20),
                Spacing = 10,
                Children =
                {
                    Field("Email", "Email"),
                    CommandButton("Get security questions", "LoadQuestionsCommand"),
                    questions,
                    Field("New password", "NewPassword", true),
                    Field("Confirm new password", "ConfirmPassword", true),
                    CommandButton("Reset password", "ResetCommand")
                }
            });
        }
    }
}
