/*
 * Handles taps in a team's contact page: a tapped team member opens that person's detail page, and
 * a tapped contact method is handed to the app service to carry out. Both handlers read the
 * selected item before clearing the selection.
 */
using System;
using Xamarin.Forms;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.ViewModels;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class ContactTeamView : BaseContentView
    {
        public ContactTeamView()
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

        void OnMemberSelected(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            var member = listView.SelectedItem as Person;
            // Clearing the selection removes the row highlight so the same row can be tapped
            // again; `member` was already read, so the pushed page still gets it.
            listView.SelectedItem = null;
            Navigation.PushAsync(ViewFactory.CreatePage<ContactPersonViewModel, ContactPersonView>(
            (vm, v) =>
            {
                // The callback runs on the newly created view model, so the person page is
                // initialised with the tapped member before it is pushed.
                vm.Initialise(member);
            }) as ContactPersonView);
        }

        void OnItemSelected(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            var details = listView.SelectedItem as ContactMethod;
            listView.SelectedItem = null;
            // The page itself is passed along with the tapped method.
            App.Instance.Svc.ExecuteContactMethod(this,details);
        }
    }
}
