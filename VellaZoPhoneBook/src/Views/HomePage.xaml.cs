/*
 * The home launcher page turns a tapped list entry into an action. The handler reads the selected
 * AppDetailViewModel, logs an analytics event, then switches on its AppType: it launches through
 * the resolved IAppService, opens a web address, or pushes a chat, settings or feature page onto
 * the navigation stack. An exception thrown during tracking or dispatch is caught and shown as a
 * generic error alert. The header image's height follows the page width each time the page is
 * sized.
 */
using System;
using Xamarin.Forms;
using VellaZo.PhoneBook.Models.AppManagement;
using XLabs.Ioc;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using ZENLANIX.Client.Shared.Services;
using ZENLANIX.Client.Shared.Auth;

namespace VellaZo.PhoneBook.Views
{
	public partial class HomePage : BaseContentView
	{
		public HomePage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
		}

		void OnItemSelected(object sender, EventArgs args)
		{
			var listView = (sender as ListView);
			var appDetail = listView.SelectedItem as AppDetailViewModel;
			// The item is read before the selection is cleared.
			listView.SelectedItem = null; 
			try
			{
				// Track Analytics
				DependencyService.Get<IAnalyticsService>()?.TrackEvent("PhoneBook", "OpenApp", appDetail.AppName);

				// Process Action
				switch (appDetail.AppType)
				{
					case ApplicationType.App:
						Resolver.Resolve<IAppService>().LaunchApp(appDetail);
						break;
					case ApplicationType.Website:
						// Determine if app is a valid web address
						if (!string.IsNullOrEmpty(appDetail.WebsiteURl) && Uri.IsWellFormedUriString(appDetail.WebsiteURl, UriKind.Absolute))
						{
							Device.OpenUri(new Uri(appDetail.WebsiteURl));
						}
						else
						{
							Application.Current.MainPage.DisplayAlert("Error", "Can't open icon, please report issue to IT.", "OK");
						}
						break;
					case ApplicationType.LiveChat:
						// The same shared chat page is reused, and its chat is initialised before
						// each push.
						App.Instance.LiveChatViewPage.InitChat();
						Navigation.PushAsync(App.Instance.LiveChatViewPage);
						break;
					case ApplicationType.Setting:
						var settingsView = new SettingsView();
						settingsView.BindingContext = new SettingsViewModel();
						settingsView.Title = appDetail.AppName;
						NavigationPage.SetBackButtonTitle(settingsView, "Back");
						Navigation.PushAsync(settingsView);
						break;
					case ApplicationType.Feature:
						Page view = null;
						// FeatureUri must match one of these strings exactly. If nothing matches,
						// view stays null, the Title assignment throws, and the catch shows the
						// error alert.
						switch (appDetail.FeatureUri)
						{
							case "fcgraham://feedback":
								view = new FeedbackView();
								view.BindingContext = new FeedbackViewModel();
								break;
							case "fcgraham://passwordreset":
								view = Authenticator.CreatePasswordResetPage();
								break;
							case "fcgraham://news":
								view = new NewsView ();
								view.BindingContext = App.Instance.News;
								break;
							case "fcgraham://alerts":
								view = new AlertsView ();
								view.BindingContext = App.Instance.Alerts;
								break;
							case "fcgraham://phonebook":
								view = new ContactsView();
								view.BindingContext = new ContactsViewModel ();
								break;
						}
						view.Title = appDetail.AppName;
						NavigationPage.SetBackButtonTitle(view, "Back");
						Navigation.PushAsync(view);
						break;
				}
			}
			catch
			{
				Application.Current.MainPage.DisplayAlert("Error", "Can't open icon, please report issue to IT.", "OK");
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			// The header height is width divided by 2.5, so a page 400 units wide gets a 160-unit
			// header.
			var newHeight = width / 2.5;
			launcherHeaderImage.HeightRequest = newHeight;
			
			base.OnSizeAllocated(width, height);
		}
	} 
}
