/*
 * Builds the app's main menu page, which swaps one of six navigation pages into the detail area as
 * menu items are tapped. The constructor creates every section once and wires the contacts view
 * model's search state to this page. It also subscribes to the app-wide alert events, then starts
 * on Contacts with search shown. Each section handler first decides whether to hide the menu, then
 * sets SearchVisible, then sets Detail; only the Contacts handler turns search on. The email and
 * calendar items launch outside actions instead of changing the detail, and an incoming alert
 * forces the Alerts section into view.
 */
namespace VellaZo.PhoneBook.Views
{
    using System;
    using VellaZo.PhoneBook.Controls;
    using VellaZo.PhoneBook.Models;
    using VellaZo.PhoneBook.Services;
    using VellaZo.PhoneBook.ViewModels;
    using Xamarin.Forms;
    using ZENLANIX.Client.Shared.Services;
    using XLabs.Forms.Mvvm;
    using ZENLANIX.Client.Shared.Auth;

    public partial class MainViewMasterDetail 
        : ExtendedMasterDetailPage
    {
        public MainViewMasterDetail()
        {
            this.InitializeComponent();

            // In landscape the menu is shown beside the detail rather than over it.
            MasterBehavior = MasterBehavior.SplitOnLandscape;

            // A new alert switches the detail to Alerts, and a change in the unread count
            // refreshes the menu badge.
            App.Instance.UnreadAlertCountChanged += Instance_UnreadAlertCountChanged;
            App.Instance.NewAlertReceived += NewAlertReceived;
            // The badge shows the current count; the count-changed handler below keeps it so.
            UpdateAlerts();

            masterPage.Icon = Xamarin.Forms.ImageSource.FromFile("white_hamburger.png") as FileImageSource;

            // The view is kept in a local so its BindingContext, the contacts view model, can be
            // read below.
            var contactsView = ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView;
            _contactsNav = new FCNavigationPage(contactsView)
            {
                Title = "Contacts"
            };
            var contactsViewModel = contactsView.BindingContext as ContactsViewModel;

            // From here on, the contacts view model controls the search bar's placeholder and
            // visibility.
            contactsViewModel.PropertyChanged += ContactsViewModel_PropertyChanged;

            // News and Alerts get a callback that awaits their view model's Initialise; the
            // contacts, feedback and settings pages are created without one.
            _newsNav = new FCNavigationPage(ViewFactory.CreatePage<NewsViewModel, NewsView>(async (vm, v) => await vm.Initialise())as NewsView)
            { 
                Title = "News"
            };

            _alertsNav = new FCNavigationPage(ViewFactory.CreatePage<AlertsViewModel, AlertsView>(async (vm, v) => await vm.Initialise()) as AlertsView)
            {
                Title = "Alerts"
            };

            _passwordNav = new FCNavigationPage(Authenticator.CreatePasswordResetPage())
            {
                Title = "Password Reset"
            };

            _feedbackNav = new FCNavigationPage(ViewFactory.CreatePage<FeedbackViewModel, FeedbackView>() as FeedbackView)
            {
                Title = "Feedback"
            };

            _settingsNav = new FCNavigationPage(ViewFactory.CreatePage<SettingsViewModel, SettingsView>() as SettingsView)
            {
                Title = "Settings"
            };

            // The starting state matches OnContactsClicked: search shown and Contacts in the
            // detail.
            SearchVisible = true;

            Detail = _contactsNav;
            // Pages pushed from this one show "Back" as their back button text.
            NavigationPage.SetBackButtonTitle(this, "Back");

        }

        /// <summary>
        /// Only two property names are handled, and nothing checks which section is in Detail, so
        /// the update applies whatever is shown; for example, SearchVisible raised as false hides
        /// the search bar.
        /// </summary>
        void ContactsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SearchPlaceholder")
            {
                PlaceholderText = ((ContactsViewModel)sender).SearchPlaceholder;
            }

            if (e.PropertyName == "SearchVisible")
            {
                SearchVisible = ((ContactsViewModel)sender).SearchVisible;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The calendar handler's error alert is shown through App.Instance.CurrentPage, so
            // this page registers itself whenever it appears.
            App.Instance.CurrentPage = this;

            // The null-conditional call skips tracking when no analytics service is registered.
            DependencyService.Get<IAnalyticsService>()?.TrackPage(Title);

        }

        void OnContactsClicked(object sender, EventArgs args)
        {
            // On phones the menu is closed only when it is open. On Android tablets it is set to
            // false unless it is docked beside the detail (split landscape layout).
            if ((IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                IsPresented = false;
            }
            SearchVisible = true;
            Detail = _contactsNav;
        }

        void OnNewsClicked(object sender, EventArgs args)
        {
            if ((IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                IsPresented = false;
            }

            // Search belongs to Contacts, so every other section hides it.
            SearchVisible = false;
            Detail = _newsNav;
        }

        void OnAlertsClicked(object sender, EventArgs args)
        {
            // Unlike the other menu handlers, this one hides the menu on every idiom and platform,
            // unless it is docked.
            if (CanChangeIsPresented)
                this.IsPresented = false;
            SearchVisible = false;
            this.Detail = _alertsNav;
        }

        private void NewAlertReceived(object sender, long e)
        {
            // These are the same steps as OnAlertsClicked, so a new alert moves to the alerts list
            // from whatever section is open.
            if (CanChangeIsPresented)
                this.IsPresented = false;
            SearchVisible = false;
            this.Detail = _alertsNav;
        }

        /// <summary>
        /// A change in the unread count refreshes the badge.
        /// </summary>
        void Instance_UnreadAlertCountChanged(object sender, EventArgs e)
        {
            UpdateAlerts();
        }

        private void UpdateAlerts()
        {
            var unread = App.Instance.UnreadAlertCount;
            // A positive count shows as text, for example 3 becomes "3"; zero or less sets the
            // text to null so no number shows.
            alertBadge.Text = unread > 0 ? unread.ToString() : null;
        }

        void OnEmailClicked(object sender, EventArgs args)
        {
            // Unlike the section handlers, this one checks only phones, and it leaves Detail and
            // SearchVisible unchanged because email opens outside this page.
            if (this.IsPresented && Device.Idiom == TargetIdiom.Phone)
            {
                this.IsPresented = false;
            }

            DependencyService.Get<IEmailLauncher>().LaunchEmail();
        }

        void OnCalendarClicked(object sender, EventArgs args)
        {
            if ((this.IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                this.IsPresented = false;
            }

            try
            {
                // Device.OpenUri hands the URI to the platform; if it throws, the exception
                // message is shown in an alert instead of propagating.
                Device.OpenUri(new Uri("content://com.android.calendar/time/"));
            }
            catch (Exception e)
            {
                App.Instance.CurrentPage.DisplayAlert("Problem", "Calendar not supported!" + "\r\n" + e.Message, "OK");
            }
        }

        void OnPasswordClicked(object sender, EventArgs args)
        {
            if ((IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                IsPresented = false;
            }

            SearchVisible = false;
            Detail = _passwordNav;
        }

        void OnFeedbackClicked(object sender, EventArgs args)
        {
            if ((IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                IsPresented = false;
            }

            SearchVisible = false;
            Detail = _feedbackNav;
        }

        void OnSettingsClicked(object sender, EventArgs args)
        {
            if ((IsPresented && Device.Idiom == TargetIdiom.Phone)
                || (Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android && CanChangeIsPresented))
            {
                IsPresented = false;
            }

            SearchVisible = false;
            Detail = _settingsNav;
        }

        /// <summary>
        /// Each section's navigation page is created once in the constructor and reused, so
        /// switching back returns the same instance with whatever pages it holds.
        /// </summary>
        FCNavigationPage _contactsNav;
        FCNavigationPage _newsNav;
        FCNavigationPage _alertsNav;
        FCNavigationPage _settingsNav;
        FCNavigationPage _passwordNav;
        FCNavigationPage _feedbackNav;
    }
}
