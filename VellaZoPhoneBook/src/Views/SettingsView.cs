/*
 * Shows the settings page. On appearing it records itself as the app's current page and sends its
 * title to the analytics service, skipping that step when DependencyService returns none.
 */
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Data;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.Views
{
	public partial class SettingsView : BaseContentView
	{
		#region Constructors 

		public SettingsView()
		{
            InitializeComponent();

			NavigationPage.SetBackButtonTitle(this, "Back");
		}

		#endregion

		protected override void OnAppearing()
		{
			base.OnAppearing();
			App.Instance.CurrentPage = this;

			Xamarin.Forms.DependencyService.Get<ZENLANIX.Client.Shared.Services.IAnalyticsService>()?.TrackPage(this.Title);
		}
	}
}
