/*
 * Feedback page built from markup; when shown it becomes the app's current page and sends its
 * title to analytics if such a service is registered.
 */
using Xamarin.Forms;
using VellaZo.PhoneBook.ViewModels;
using XLabs.Forms.Mvvm;
using VellaZo.PhoneBook.Resources;
using XLabs.Forms.Controls;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class FeedbackView : BaseContentView
    {
        public FeedbackView()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            // The null-conditional call skips tracking when no analytics service is registered.
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);
        }
    }
}
