using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class NewsStoryView : BaseContentView
    {
        public NewsStoryView()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        /// <summary>
        /// Reading the story sends its read; the total the server returns becomes its view count.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);

            var story = (NewsStoryViewModel)BindingContext;
            story.IsNew = false;
            var views = await App.Instance.Svc.ReadStory(story.Entity);
            if (views.HasValue)
                story.TotalNumberOfViews = views.Value;
        }
    }
}
