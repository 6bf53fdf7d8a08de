/*
 * Tabbed page that shows three copies of the contacts list, titled SEARCH ALL, FAVOURITES and
 * RECENT, each wrapped in its own navigation page and coloured yellow on blue. When the user
 * switches tabs, the handler finds the contacts page at the root of the shown tab and sets its
 * view model's filter to match. `_contactsView` starts as the SEARCH ALL list and afterwards
 * always points at the list of the last tab selected.
 */
using VellaZo.PhoneBook.Resources;
using VellaZo.PhoneBook.ViewModels;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Data.Models.Core;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class ContactsTabView : SuperExtendedTabbedPage
    {
        private FCNavigationPage _favouritesView;
        private FCNavigationPage _recentView;
        private FCNavigationPage _allView;

        private ContactsView _contactsView;

        public ContactsTabView()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");

            this.TintColor = ColorResources.FCYellow;

            this.BarTintColor = ColorResources.FCBlue;

            // This instance becomes the root of the SEARCH ALL tab, so that tab is the one
            // `_contactsView` refers to before any tab change.
            _contactsView = ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView;

            _favouritesView = new FCNavigationPage(ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView) {Title = "FAVOURITES" };
            _recentView = new FCNavigationPage(ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView) {Title = "RECENT" };
            _allView = new FCNavigationPage(_contactsView) {Title = "SEARCH ALL"};

            // Tabs are added in this order, so SEARCH ALL is the first tab.
            Children.Add(_allView);
            Children.Add(_favouritesView);
            Children.Add(_recentView);

            this.CurrentPageChanged += ContactsTabView_CurrentPageChanged;
        }

        void ContactsTabView_CurrentPageChanged()
        {
            // Each tab has its own list; the filter is set on the one shown.
            _contactsView = (ContactsView)((NavigationPage)CurrentPage).RootPage;
            // The tab is matched by reference against the stored navigation pages; the enum value
            // is stored as an int because the view model's filter is an int.
            if (CurrentPage == _allView)
            {
                ((_contactsView.BindingContext as ContactsViewModel)).SelectedFilter = (int)ContactFilter.All;
            }
            else if (CurrentPage == _favouritesView)
            {
                ((_contactsView.BindingContext as ContactsViewModel)).SelectedFilter = (int)ContactFilter.Favs;
            }
            else if (CurrentPage == _recentView)
            {
                ((_contactsView.BindingContext as ContactsViewModel)).SelectedFilter = (int)ContactFilter.Recents;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);
        }
    }
}
