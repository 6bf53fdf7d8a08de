using System;
using VellaZo.PhoneBook.ViewModels;
using Xamarin.Forms;
using ZENLANIX.Client.Shared.Services;

namespace VellaZo.PhoneBook.Views
{
    public partial class NewsView : BaseContentView
    {
        public NewsView()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, "Back");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Instance.CurrentPage = this;
            DependencyService.Get<IAnalyticsService>()?.TrackPage(this.Title);
        }

        void OnStorySelected(object sender, EventArgs args)
        {
            var listView = sender as ListView;
            var story = listView.SelectedItem as NewsStoryViewModel;
            listView.SelectedItem = null;
            OpenDetail(Navigation, story, "OpenStory", () => new NewsStoryView { BindingContext = story });
        }
    }
}
