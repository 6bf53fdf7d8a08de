using System;
using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class AlertsView : BaseContentView
    {
        public AlertsView()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);
        }

        void OnAlertSelected(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            var alert = listView.SelectedItem as AlertViewModel;
            listView.SelectedItem = null;
            OpenDetail(Navigation, alert, "OpenAlert", () => new AlertDetailView { BindingContext = alert });
        }
    }
}
