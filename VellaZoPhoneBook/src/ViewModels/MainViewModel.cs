/*
 * Drives the launcher home screen. The first time the view appears in an app instance, it records
 * the first run and refreshes the user's contact info. A later appearance with the refresh flag
 * set refreshes the contact info again. The alerts, news and tile list are loaded only once,
 * guarded by IsInitialized. GetApps builds the bound tile collection from the service result plus
 * two fixed tiles. A tapped tile reaches OpenApp through AppSelectedCommand, which dispatches on
 * the tile's AppType to launch, browse or navigate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Collections.ObjectModel;
using VellaZo.PhoneBook.Models.AppManagement;
using XLabs.Ioc;
using Xamarin.Forms;
using VellaZo.PhoneBook.Services;
using System.Threading.Tasks;
using ZENLANIX.Client.Shared.Auth;
using VellaZo.PhoneBook.Data.Models.Settings;

namespace VellaZo.PhoneBook.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public MainViewModel()
        {
        }

        /// <summary>
        /// Callers cannot await this async void method, so it sets and clears the busy state
        /// itself. The contact info update comes before the IsInitialized check, so it can still
        /// run on appearances after initialization.
        /// </summary>
        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();

            IsBusy = true;

            // NewInstance is cleared at once, so the welcome path runs once per app instance;
            // later appearances can refresh only through the UpdateUserContactInfo flag.
            if (App.Instance.NewInstance)
            {
                App.Instance.NewInstance = false;

                BusyMessage = "Welcome to Graham...";

                // The setting is written only when FirstRun() reports true.
                if (App.Instance.Svc.FirstRun())
                {
                    //Save First Run
                    App.Instance.Svc.SaveSetting(SettingsKeys.FirstRun, "False");
                }

                await App.Instance.Svc.UpdateUserContactInfo();
            }
            else if (App.Instance.UpdateUserContactInfo)
            {
                IsBusy = true;
                BusyMessage = "Loading...";
                App.Instance.UpdateUserContactInfo = false;
                await App.Instance.Svc.UpdateUserContactInfo();
            }

            // After the first full pass, an appearance does only the contact refresh above, but it
            // must still clear the busy state before returning.
            if (IsInitialized)
            {
                BusyMessage = "";
                IsBusy = false;
                return;
            }

            // The flag is set before the awaits, so an appearance during loading takes the early
            // return instead of starting a second load.
            IsInitialized = true;

            // Alerts, news and apps load one after another, not in parallel.
            await App.Instance.Alerts.Initialise();
            await App.Instance.News.Initialise();
            await GetApps();

            BusyMessage = "";
            IsBusy = false;
        }

        /// <summary>
        /// A null service result yields an empty collection, and the two fixed tiles are always
        /// appended. For example, 3 apps from the service give 5 tiles, ending with Live Chat and
        /// Settings. Assigning a new collection raises the Apps change through SetProperty.
        /// </summary>
        public async Task GetApps()
        {
            IsBusy = true;
            BusyMessage = "Please wait...";

			List<AppDetails> apps = await App.Instance.Svc.GetApps();

			if (apps != null)
			{
				Apps = new ObservableCollection<AppDetailViewModel>(apps.Select((e) => new AppDetailViewModel(e)));
			}
			else
			{
				Apps = new ObservableCollection<AppDetailViewModel>();
			}

			// These built-in tiles carry no service data; OpenApp recognises them only by AppType.
			Apps.Add(new AppDetailViewModel() { IconName = "LiveChat.png", HasIconName = true, AppName = "Live Chat", AppType = Models.AppManagement.ApplicationType.LiveChat } );
			Apps.Add(new AppDetailViewModel() { IconName = "LauncherSettings.png", HasIconName = true, AppName = "Settings", AppType = Models.AppManagement.ApplicationType.Setting });

            BusyMessage = string.Empty;
            IsBusy = false;

            return;
        }

        private ObservableCollection<AppDetailViewModel> _apps;

        public ObservableCollection<AppDetailViewModel> Apps
        {
            get { return _apps; }
            set { SetProperty(ref _apps, value, "Apps"); }
        }

        public bool IsInitialized { get; set; }

        ICommand _appSettingsCommand;

        public ICommand AppSettingsCommand
        {
            get
            {
                // The command is created on first access and then cached, so bindings always get
                // the same instance.
                return _appSettingsCommand ?? (_appSettingsCommand = new Command((x) =>
                {
                    Navigation.PushAsync<SettingsViewModel>();
                }));
            }
        }

        ICommand _appSelectedCommand;

        public ICommand AppSelectedCommand
        {
            get
            {
                // The parameter is the tapped item. Anything that is not an AppDetailViewModel
                // becomes null, which makes OpenApp throw inside its try and show the error alert.
                return _appSelectedCommand ?? (_appSelectedCommand = new Command((x) =>
                {
                    OpenApp(x as AppDetailViewModel);
                }));
            }
        }

        void OpenApp(AppDetailViewModel app)
        {
            try
            {
                // Analytics is optional. The event is recorded before dispatch, so it is tracked
                // even when opening fails.
                var analytics = Xamarin.Forms.DependencyService.Get<ZENLANIX.Client.Shared.Services.IAnalyticsService>();

                if (analytics != null)
                {
                    analytics.TrackEvent("PhoneBook", "OpenApp", app.AppName);
                }

                switch (app.AppType)
                {
                    case ApplicationType.App:
                        {
                            Resolver.Resolve<IAppService>().LaunchApp(app);
                            break;
                        }
                    case ApplicationType.Website:
                        {
                            // The URL must be non-empty and a well-formed absolute URI; a relative
                            // path such as "home/index" fails the check and shows the alert.
                            if (!string.IsNullOrEmpty(app.WebsiteURl) && Uri.IsWellFormedUriString(app.WebsiteURl, UriKind.Absolute))
                            {
                                Device.OpenUri(new Uri(app.WebsiteURl));
                                break;
                            }

                            Application.Current.MainPage.DisplayAlert("Error", "Can't open icon, please report issue to IT.", "OK");
                            break;
                        }
                    case ApplicationType.LiveChat:
                        {
                            // The same page instance is reused each time, and it is reinitialised
                            // before being pushed.
                            App.Instance.LiveChatViewPage.InitChat();
                            Navigation.PushAsync(App.Instance.LiveChatViewPage);
                            break;
                        }
                    case ApplicationType.Feature:
                        {
                            // Feature URIs are matched exactly; an unmatched value falls through
                            // and nothing opens.
                            switch (app.FeatureUri)
                            {
                                case "fcgraham://feedback":
                                    Navigation.PushAsync<FeedbackViewModel>((vm, v) => { v.Title = app.AppName; });
                                    break;
                                case "fcgraham://passwordreset":
                                    {
                                        var v = ZENLANIX.Client.Shared.Auth.Authenticator.CreatePasswordResetPage();
                                        v.Title = app.AppName;
                                        NavigationPage.SetBackButtonTitle(v, "Back");
                                        Navigation.PushAsync(v);
                                        break;
                                    }
                                case "fcgraham://news":
                                    var newsView = new Views.NewsView { BindingContext = App.Instance.News };
                                    NavigationPage.SetBackButtonTitle(newsView, "Back");
                                    Navigation.PushAsync(newsView);
                                    break;
                                case "fcgraham://alerts":
                                    var alertsView = new Views.AlertsView { BindingContext = App.Instance.Alerts };
                                    NavigationPage.SetBackButtonTitle(alertsView, "Back");
                                    Navigation.PushAsync(alertsView);
                                    break;
                                case "fcgraham://phonebook":
                                    Navigation.PushAsync<ContactsViewModel>((vm, v) => { v.Title = app.AppName; });
                                    break;
                            }

                            break;
                        }                     
                }
            }
            catch
            {
                // Only synchronous exceptions land here; errors from the PushAsync tasks, which
                // are not awaited, are not caught.
                Application.Current.MainPage.DisplayAlert("Error", "Can't open icon, please report issue to IT.", "OK");
            }
        }
    }   
}
