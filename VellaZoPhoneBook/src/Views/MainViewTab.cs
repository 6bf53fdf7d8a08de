using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Resources;
using VellaZo.PhoneBook.ViewModels;
using System;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace VellaZo.PhoneBook.Views
{
	public partial class MainViewTab : SuperExtendedTabbedPage
	{
		#region Container Properties

		/// <summary>
		/// These four are assigned only on tablets and stay null on phones; only the tablet message
		/// handlers read them.
		/// </summary>
		MasterDetailPage _contactsMD;
		MasterDetailPage _newsMD;
		MasterDetailPage _alertsMD;
		MasterDetailPage _moreMD;

		#endregion

		public MainViewTab()
		{
            InitializeComponent();

			NavigationPage.SetBackButtonTitle(this, "Back");

			App.Instance.NewAlertReceived += App_NewAlertReceived;

			//add padding for iphones
			if (Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Phone)
				Padding = new Thickness(0, 20, 0, 0);

			//tab colors
			this.TintColor = ColorResources.FCYellow;
			this.BarTintColor = ColorResources.FCBlue;

			// Only News and Alerts pass an initialiser callback; Contacts and More views start
			// without one.
			ContactsView contactsView = ViewFactory.CreatePage<ContactsViewModel, ContactsView>() as ContactsView;
			NewsView newsView = ViewFactory.CreatePage<NewsViewModel, NewsView>(async (vm, v) => await vm.Initialise()) as NewsView;
			AlertsView alertsView = ViewFactory.CreatePage<AlertsViewModel, AlertsView>(async (vm, v) => await vm.Initialise()) as AlertsView;
			MoreView moreView = ViewFactory.CreatePage<MoreViewModel, MoreView>() as MoreView;

			if (Device.Idiom == TargetIdiom.Phone)
			{
				this.Children.Add(new FCNavigationPage(contactsView) { Title = "Contacts", Icon = "TabContacts.png" });
				this.Children.Add(new FCNavigationPage(newsView) { Title = "News", Icon = "TabNews.png" });
				this.Children.Add(new FCNavigationPage(alertsView) { Title = "Alerts", Icon = "TabAlerts.png" });
				this.Children.Add(new FCNavigationPage(moreView) { Title = "More", Icon = "TabMore.png" });

			}
			else if (Device.Idiom == TargetIdiom.Tablet)
			{
				#region Titles

				// A page used as a MasterDetailPage master must have a Title, so each is set here
				// and copied to the wrapping navigation pages.
				contactsView.Title = "Contacts";
				newsView.Title = "News";
				alertsView.Title = "Alerts";
				moreView.Title = "More";

				#endregion

				#region Container Definations

				//empty view needs to go inside a navigation page for managing page push/popup
				//create master detail pages for each tab
				//master detail pages
				_contactsMD = new MasterDetailPage
				{
					BackgroundColor = Color.Black,
					Master = contactsView,
					Detail = new FCNavigationPage(new EmptyDetailView()),
					Title = "Contacts",
					Icon = "TabContacts.png"
				};
				_newsMD = new MasterDetailPage
				{
					BackgroundColor = Color.Black,
					Master = new FCNavigationPage(newsView) { Title = newsView.Title },
					Detail = new FCNavigationPage(new EmptyDetailView()),
					Title = "News",
					Icon = "TabNews.png"
				};
				_alertsMD = new MasterDetailPage
				{
					BackgroundColor = Color.Black,
					Master = new FCNavigationPage(alertsView) { Title = alertsView.Title },
					Detail = new FCNavigationPage(new EmptyDetailView()),
					Title = "Alerts",
					Icon = "TabAlerts.png"
				};
				_moreMD = new MasterDetailPage
				{
					BackgroundColor = Color.Black,
					Master = new FCNavigationPage(moreView) { Title = moreView.Title },
					Detail = new FCNavigationPage(new EmptyDetailView()),
					Title = "More",
					Icon = "TabMore.png"
				};

				// Split keeps the list visible beside its detail pane instead of hiding it behind
				// a swipe.
				_contactsMD.MasterBehavior = MasterBehavior.Split;
				_newsMD.MasterBehavior = MasterBehavior.Split;
				_alertsMD.MasterBehavior = MasterBehavior.Split;
				_moreMD.MasterBehavior = MasterBehavior.Split;

				#endregion

				#region Add new tabs

				this.Children.Add(_contactsMD);
				this.Children.Add(_newsMD);
				this.Children.Add(_alertsMD);
				this.Children.Add(_moreMD);

				#endregion

				// Setup message subs
				this.SetupMessageSubs();
			}
		}

		void App_NewAlertReceived(object sender, long e)
		{
			// Index 2 is Alerts because both branches add tabs in the order Contacts, News,
			// Alerts, More; reordering them breaks this jump.
			CurrentPage = this.Children[2];  // Go to Alerts tab
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			App.Instance.CurrentPage = this;

			// Go straight to Alert view if app was opened from an alert notification
			if (App.Instance.LastNotifiedAlert.HasValue)
			{
				// LastNotifiedAlert is not cleared here, so every appearance switches to Alerts
				// while it still holds a value.
				CurrentPage = this.Children[2]; // Alerts tab
			}

			// With no analytics service registered, the call is skipped.
			Xamarin.Forms.DependencyService.Get<ZENLANIX.Client.Shared.Services.IAnalyticsService>()?.TrackPage(this.Title);
		}

		/// <summary>
		/// Each subscription matches on sender type and message name, so senders must pass the same
		/// type and exact string.
		/// </summary>
		void SetupMessageSubs()
		{
			/// add logic for Message Center related to navigation

			/// Open Contact
			MessagingCenter.Subscribe<VellaZo.PhoneBook.Data.Models.Contacts.ContactBase>(this, "OpenContact", (entity) =>
				{
					// Person is checked before Team; any other contact type leaves this unset.
					Page detailView = null;

					//load detail view according to contact type
					if (entity is VellaZo.PhoneBook.Data.Models.Contacts.Person)
					{
						detailView = ViewFactory.CreatePage<ContactPersonViewModel, ContactPersonView>(
							(vm, v) => vm.Initialise(entity)) as ContactPersonView;
					}
					else if (entity is VellaZo.PhoneBook.Data.Models.Contacts.Team)
					{
						detailView = ViewFactory.CreatePage<ContactTeamViewModel, ContactTeamView>(
							(vm, v) => vm.Initialise(entity)) as ContactTeamView;
					}

					//switch contacts tab to detail view
					_contactsMD.Detail = new FCNavigationPage(detailView);
				});

			/// Open News story
			MessagingCenter.Subscribe<NewsStoryViewModel>(this, "OpenStory", (entity) =>
				{
					// Each message replaces the whole detail navigation page, discarding whatever
					// was pushed in the previous detail.
					Page detailView = new NewsStoryView();
					detailView.BindingContext = entity;
					detailView.Title = "News Story";

					//switch news tab to detail view
					_newsMD.Detail = new FCNavigationPage(detailView);
				});

			/// Open Alert
			MessagingCenter.Subscribe<AlertViewModel>(this, "OpenAlert", (entity) =>
				{
					Page detailView = new AlertDetailView();
					detailView.BindingContext = entity;
					detailView.Title = "Alert Details";

					//switch alerts tab to detail view
					_alertsMD.Detail = new FCNavigationPage(detailView);
				});

			/// Open Password Portal (Tablet)
			MessagingCenter.Subscribe<MoreView>(this, "OpenPasswordPortal", (entity) =>
				{
					// Set password reset page to detail
					Page detailView = ZENLANIX.Client.Shared.Auth.Authenticator.CreatePasswordResetPage();

					// Append or replace in More tab
					_moreMD.Detail = new FCNavigationPage(detailView);
				});

			/// Open Settings view (Tablet)
			MessagingCenter.Subscribe<MoreView>(this, "OpenSettings", (entity) =>
				{
					// Set settings view to detail
					Page detailView = ViewFactory.CreatePage<SettingsViewModel, SettingsView>() as SettingsView;

					// Append or replace in More tab
					_moreMD.Detail = new FCNavigationPage(detailView);
				});

			/// Open Feedback view (Tablet)
			MessagingCenter.Subscribe<MoreView>(this, "OpenFeedback", (entity) =>
				{
					// Set feedback view to detail
					Page detailView = ViewFactory.CreatePage<FeedbackViewModel, FeedbackView>() as FeedbackView;

					// Append or replace in More tab
					_moreMD.Detail = new FCNavigationPage(detailView);
				});
		}
	}
}
