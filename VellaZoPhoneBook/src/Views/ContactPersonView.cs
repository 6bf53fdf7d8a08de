using System;
using VellaZo.PhoneBook.Data.Models.Contacts;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class ContactPersonView : BaseContentView
    {
        public ContactPersonView()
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

        void OnItemSelected(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            var details = listView.SelectedItem as ContactMethod;
            listView.SelectedItem = null;
            App.Instance.Svc.ExecuteContactMethod(this, details);
        }
    }
}
