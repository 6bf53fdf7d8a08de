using VellaZo.PhoneBook.Resources;
using VellaZo.PhoneBook.ViewModels;
using XLabs.Forms.Mvvm;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using VellaZo.PhoneBook.Controls;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class ContactsTabView : SuperExtendedTabbedPage
    {
        private FCNavigationPage _favouritesView;
        private FCNavigationPage _recentView;
        private FCNavigationPage _allView;

        private ContactsView _collapsoTableView;

        public ContactsTabView()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");

            this.TintColor = ColorResources.FCYellow;

            this.BarTintColor = ColorResources.FCBlue;

            _collapsoTableView = ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView;

            _favouritesView = new FCNavigationPage(ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView) {Title = "FAVOURITES" };
            _recentView = new FCNavigationPage(ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView) {Title = "RECENT" };
            _allView = new FCNavigationPage(_collapsoTableView) {Title = "SEARCH ALL"};

            Children.Add(_allView);
            Children.Add(_favouritesView);
            Children.Add(_recentView);

            this.CurrentPageChanged += ContactsTabView_CurrentPageChanged;
        }

        void ContactsTabView_CurrentPageChanged()
        {
            // Each tab has its own list; the filter is set on the one shown.
            _collapsoTableView = (ContactsView)((NavigationPage)CurrentPage).RootPage;
            if (CurrentPage == _allView)
            {
                ((_collapsoTableView.BindingContext as ContactsViewModel)).SelectedFilter = 0;
            }
            else if (CurrentPage == _favouritesView)
            {
                ((_collapsoTableView.BindingContext as ContactsViewModel)).SelectedFilter = 1;
            }
            else if (CurrentPage == _recentView)
            {
                ((_collapsoTableView.BindingContext as ContactsViewModel)).SelectedFilter = 2;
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
