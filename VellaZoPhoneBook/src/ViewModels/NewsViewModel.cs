/*
 * Supplies news to the views. NewsStoryViewModel exposes one Story for binding and writes IsNew
 * and view counts back to it. NewsViewModel fetches stories, sorts them newest first and wraps
 * each one. It then publishes the list on the main thread, where the Stories setter notifies the
 * launcher summary properties and raises LauncherNewsDescChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using VellaZo.PhoneBook.Data.Models.News;
using XLabs.Ioc;
using Xamarin.Forms;

namespace VellaZo.PhoneBook.ViewModels
{
    public class NewsStoryViewModel : BaseViewModel
    {
        private Story _story;

        public NewsStoryViewModel()
        {
        }

        public NewsStoryViewModel(Story story)
        {
            _story = story;
        }

        public long ID { get { return _story.ID; } }
        public string Title { get { return _story.Title; } }
        public string Category { get { return _story.Category; } }
        public string URL { get { return _story.URL; } }
        public string Content { get { return _story.Content; } }
        public string PictureURL { get { return _story.PictureURL; } }
        /// <summary>
        /// The setter writes through to the wrapped Story, so Entity reflects the change.
        /// </summary>
        public bool IsNew { get { return _story.IsNew; } set { _story.IsNew = value; NotifyPropertyChanged("IsNew"); } }
        public string AgeText { get { return _story.AgeText; } }
        
        /// <summary>
        /// The formatted property is also notified, because its text derives from this value.
        /// </summary>
        public long TotalNumberOfViews { get { return _story.TotalNumberOfViews; } set { _story.TotalNumberOfViews = value; NotifyPropertyChanged("TotalNumberOfViews"); NotifyPropertyChanged(() => TotalNumberOfViewsFormatted); } }
        /// <summary>
        /// N0 groups digits without decimals; for example, 12345 becomes "12,345 views" in en-US.
        /// </summary>
        public string TotalNumberOfViewsFormatted { get { return string.Format("{0:N0} views", TotalNumberOfViews); } }

        public Story Entity { get { return _story; } }
    }

    public class NewsViewModel : BaseViewModel
    {
        List<NewsStoryViewModel> _stories;

        public NewsViewModel()
        {
        }

        public async Task Initialise()
        {
            IsBusy = true;

            var stories = await App.Instance.Svc.GetNewsStories();

            // Comparing s2 to s1 sorts in descending order, so the newest CreateDate comes first.
            stories.Sort( (Story s1, Story s2) => { return s2.CreateDate.CompareTo(s1.CreateDate); } );

            var  newStories = new List<NewsStoryViewModel>();

            foreach (var story in stories)
            {                
                newStories.Add(new NewsStoryViewModel(story));
            }

            // The list is assigned on the main thread because the setter raises binding
            // notifications and an event.
            Device.BeginInvokeOnMainThread(() => 
            {
                Stories = newStories;
            });

            IsBusy = false;
        }

        public override async void OnViewAppearing()
        {
            base.OnViewAppearing();

            // Stories are reloaded on every appearance.
            await Initialise(); 
        }

        public List<NewsStoryViewModel> Stories
        {
            get { return _stories; }
            // One assignment notifies every property derived from the list, and also the launcher
            // event.
            set { _stories = value;
                NotifyPropertyChanged("Stories");
                NotifyPropertyChanged("LauncherNewsDesc");
                NotifyPropertyChanged("IsLauncherNewsUnRead");
                if (LauncherNewsDescChanged != null) LauncherNewsDescChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler LauncherNewsDescChanged;

        public string LauncherNewsDesc
        {
            // Gives the title of the first story, which is the newest after Initialise, or null
            // when the list is null or empty.
            get { return Stories == null ? null : Stories.FirstOrDefault() == null ? null : Stories.FirstOrDefault().Title; }
        }

        public bool IsLauncherNewsUnRead
        {
            // This is false when there is no first story; otherwise it follows that story's IsNew.
            get { return Stories != null && Stories.FirstOrDefault() != null && Stories.FirstOrDefault().IsNew; }

        }
    }
}
