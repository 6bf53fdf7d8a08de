/*
 * Placeholder detail page that reports itself as the current page and records a page view for
 * analytics each time it appears.
 */
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using VellaZo.PhoneBook.Resources;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class EmptyDetailView : BaseContentView
    {
        public EmptyDetailView()
        {
            InitializeComponent();

            // Only iOS tablets get the padding; every other platform and idiom keeps the markup's
            // padding.
            if(Device.OS == TargetPlatform.iOS && Device.Idiom == TargetIdiom.Tablet)
            {
                Padding = new Thickness(0,20,0,0);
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
