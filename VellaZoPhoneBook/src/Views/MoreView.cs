/*
 * Handles taps on the More tab's list. Password reset, feedback and settings either push a page
 * onto this view's navigation stack (phones and Android tablets) or, on other tablets, send a
 * MessagingCenter message with this view as sender, which MainViewTab handles by replacing the
 * More tab's detail pane. Calendar, email and payroll cells hand a URI to the operating system
 * instead. On each appearance the view records itself as the app's current page and reports its
 * title to analytics.
 */
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using System;
using Xamarin;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;

namespace VellaZo.PhoneBook.Views
{
	public partial class MoreView : BaseMasterView
	{
		public MoreView()
		{
            InitializeComponent();

			NavigationPage.SetBackButtonTitle(this, "Back");
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			App.Instance.CurrentPage = this;

			Xamarin.Forms.DependencyService.Get<ZENLANIX.Client.Shared.Services.IAnalyticsService>()?.TrackPage(this.Title);
		}

		public void OnPasswordPortalCellTapped(object sender, EventArgs e)
		{
			// Android tablets are matched here first, so they take the push path. The else branch
			// is reached only by tablets on other platforms, whose split More tab shows the page
			// in its detail pane.
			if (Device.Idiom == TargetIdiom.Phone ||
				(Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android))
			{
				// Push password reset page into nav stack
				this.Navigation.PushAsync(ZENLANIX.Client.Shared.Auth.Authenticator.CreatePasswordResetPage());
			}
			else if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Send message to load password reset on detail page
				MessagingCenter.Send(this, "OpenPasswordPortal");
			}
		}

		public void OnFeedbackCellTapped(object sender, EventArgs e)
		{
			if (Device.Idiom == TargetIdiom.Phone ||
				(Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android))
			{
				this.Navigation.PushAsync(ViewFactory.CreatePage<FeedbackViewModel, FeedbackView>() as Page);
			}
			else if (Device.Idiom == TargetIdiom.Tablet)
			{
				// Send message to load feedback on detail page
				MessagingCenter.Send(this, "OpenFeedback");
			}
		}


		public void OnCalendarCellTapped(object sender, EventArgs e)
		{
			// The reference instant is 2001-01-01 00:00 UTC;
			// CALSHOW takes whole seconds since then.
			DateTimeOffset referenceDate = new DateTimeOffset(new DateTime(2001, 1, 1), TimeSpan.Zero);
			DateTimeOffset now = new DateTimeOffset(DateTime.Now);
			TimeSpan delta = now.Subtract(referenceDate);

			if (Device.OS == TargetPlatform.iOS)
			{
				// The cast drops the fraction, so 90.7 seconds becomes CALSHOW:90. Other platforms
				// do nothing.
				Device.OpenUri(new Uri(string.Format("CALSHOW:{0}", (long)delta.TotalSeconds)));
			}
		}

		public void OnEmailCellTapped(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("message://"));
		}

		public void OnPayrollKioskCellTapped(object sender, EventArgs e)
		{
			Device.OpenUri(new Uri("https://payroll-kiosk.example/"));
		}

		public void OnSettingsCellTapped(object sender, EventArgs e)
		{
			try
			{
				if (Device.Idiom == TargetIdiom.Phone ||
					(Device.Idiom == TargetIdiom.Tablet && Device.OS == TargetPlatform.Android))
				{
					// Push settings VM into nav stack
					this.Navigation.PushAsync(ViewFactory.CreatePage<SettingsViewModel, SettingsView>() as SettingsView);
				}
				else if (Device.Idiom == TargetIdiom.Tablet)
				{
					// Send message to load settings on detail page
					MessagingCenter.Send(this, "OpenSettings");
				}
			}
			catch (Exception ex)
			{
				// Exceptions raised while building the settings page or starting navigation are
				// reported to Insights rather than escaping the tap handler.
				Insights.Report(ex);
			}
		}
	}
}
