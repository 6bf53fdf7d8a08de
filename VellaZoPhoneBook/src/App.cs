using System;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using ZENLANIX.Client.Shared.Auth;

namespace VellaZo.PhoneBook
{
    /// <summary>
    /// The app: its services and shared view models. Sign-in starts with it, and the shell for the
    /// device is shown once the user is in.
    /// </summary>
    public class App : Application
    {
        private int _unreadAlertCount;
        private LiveChatView _liveChatView;

        public App()
        {
            Instance = this;

            ViewFactory.Register<HomePage, MainViewModel>();
            ViewFactory.Register<ContactsView, ContactsViewModel>();
            ViewFactory.Register<ContactPersonView, ContactPersonViewModel>();
            ViewFactory.Register<ContactTeamView, ContactTeamViewModel>();
            ViewFactory.Register<NewsView, NewsViewModel>();
            ViewFactory.Register<AlertsView, AlertsViewModel>();
            ViewFactory.Register<MoreView, MoreViewModel>();
            ViewFactory.Register<SettingsView, SettingsViewModel>();
            ViewFactory.Register<FeedbackView, FeedbackViewModel>();
            ViewFactory.Register<EmailContact, EmailContactViewModel>();
            ViewFactory.Register<LiveChatView, LiveChatViewModel>();

            Svc = new PhoneBookSvc();
            UserModel.Current = new UserModel();
            Alerts = new AlertsViewModel();
            News = new NewsViewModel();
            NewInstance = true;

            Authenticator.Shared.SetMainPage = SetMainPage;
            Authenticator.Shared.AuthenticateAndStartInUIThread();
        }

        public static App Instance { get; private set; }

        public PhoneBookSvc Svc { get; private set; }

        public AlertsViewModel Alerts { get; private set; }

        public NewsViewModel News { get; private set; }

        /// <summary>
        /// True until the first page of the shell has refreshed the user's contacts.
        /// </summary>
        public bool NewInstance { get; set; }

        /// <summary>
        /// Set when the user's contacts are to be downloaded again when a contacts page appears.
        /// </summary>
        public bool UpdateUserContactInfo { get; set; }

        /// <summary>
        /// The page that appeared last.
        /// </summary>
        public Page CurrentPage { get; set; }

        /// <summary>
        /// The alert whose notification started the app, if one did.
        /// </summary>
        public long? LastNotifiedAlert { get; set; }

        public LiveChatView LiveChatViewPage
        {
            get { return _liveChatView ?? (_liveChatView = new LiveChatView { Title = "Live Chat" }); }
        }

        public event EventHandler UnreadAlertCountChanged;

        public event EventHandler<long> NewAlertReceived;

        public int UnreadAlertCount
        {
            get { return _unreadAlertCount; }
            set
            {
                if (value == _unreadAlertCount)
                    return;
                _unreadAlertCount = value;
                UnreadAlertCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// An alert's notification arrived while the app is running.
        /// </summary>
        public void NotifyNewAlert(long alertId)
        {
            LastNotifiedAlert = alertId;
            NewAlertReceived?.Invoke(this, alertId);
        }

        /// <summary>
        /// Tabs on iOS, the side menu on Android tablets and the launcher on phones; the inactivity
        /// lock starts with it.
        /// </summary>
        private void SetMainPage()
        {
            InactivityHandler.LastActive = DateTime.Now;
            InactivityHandler.Start();

            if (Device.OS == TargetPlatform.iOS)
                MainPage = new MainViewTab();
            else if (Device.Idiom == TargetIdiom.Tablet)
                MainPage = new MainViewMasterDetail { BindingContext = new MainViewMasterDetailViewModel() };
            else
                MainPage = new FCNavigationPage(ViewFactory.CreatePage<MainViewModel, HomePage>() as Page);
        }
    }
}
