using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class AlertDetailView : BaseContentView
    {
        public AlertDetailView()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        /// <summary>
        /// Showing the alert marks it read.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);

            await ((AlertViewModel)BindingContext).MarkAsRead();
        }
    }
}
