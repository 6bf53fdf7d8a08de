using System.IO;
using System.Linq;
using AndroidStandIn;
using Newtonsoft.Json.Linq;
using VellaZo.PhoneBook.Models.AppManagement;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using Xunit;

namespace VellaZo.PhoneBook.Tests
{
    /// <summary>
    /// News, alerts, the phone's launcher and live chat, as Alice uses them.
    /// </summary>
    public class LauncherTests : AppTest
    {
        public LauncherTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Theory]
        [InlineData(HostNetwork.WiFi, 6, null)]
        [InlineData(HostNetwork.None, 5, 1)]
        public void News_come_newest_first_and_opening_a_story_sends_or_queues_its_read(HostNetwork network, long views, int? queued)
        {
            SignInAlice();
            Host.WaitFor(() => TileShows("News", "Payroll dates over the holidays", "NEW"));
            Host.Network = network;

            OpenTile("News");
            var news = (NewsViewModel)WaitForPage<NewsView>().BindingContext;
            Host.WaitFor(() => !news.IsBusy && news.Stories != null);
            Assert.Equal(new long[] { 3, 2, 1 }, news.Stories.Select(s => s.ID));
            TapRow<NewsStoryViewModel>(Find<ListView>(), s => s.ID == 3);
            var story = (NewsStoryViewModel)WaitForPage<NewsStoryView>().BindingContext;

            Host.WaitFor(() => story.TotalNumberOfViews == views && (int?)Queue()["ReadStories"]?["3"] == queued);
            Assert.False(story.IsNew);
            Host.Back();
            WaitForPage<NewsView>();
            Host.Back();
            WaitForPage<HomePage>();
            Host.WaitFor(() => TileShows("News", "Payroll dates over the holidays"));
        }

        [Fact]
        public void Cached_news_are_put_newest_first()
        {
            SignInAlice();
            Host.WaitFor(() => TileShows("News", "Payroll dates over the holidays", "NEW"));
            Host.WaitFor(() => App.Instance.Svc.GetSetting("DownloadNewsUsingMobileData") == "False");
            var file = Path.Combine(Host.DataDir, "files", "news.json");
            File.WriteAllText(file, new JArray(JArray.Parse(File.ReadAllText(file)).Reverse()).ToString());
            // Alice downloads no news over mobile data: the app starts again and reads its cache.
            Host.Network = HostNetwork.Mobile;
            Start();
            EnterPin(AlicePin);

            WaitForPage<HomePage>();
            Host.WaitFor(() => TileShows("News", "Payroll dates over the holidays", "NEW"));
            Assert.Equal(new long[] { 3, 2, 1 }, App.Instance.News.Stories.Select(s => s.ID));
        }

        [Theory]
        [InlineData(HostNetwork.WiFi, "[]")]
        [InlineData(HostNetwork.None, "[2]")]
        public void Alerts_show_the_unread_count_and_opening_one_marks_it_read(HostNetwork network, string queued)
        {
            SignInAlice();
            Host.WaitFor(() => TileShows("Alerts", "Building evacuation drill", "3"));
            Host.Network = network;

            OpenTile("Alerts");
            WaitForPage<AlertsView>();
            Host.WaitFor(() => !App.Instance.Alerts.IsBusy);
            TapRow<AlertViewModel>(Find<ListView>(), a => a.ID == 2);
            var page = WaitForPage<AlertDetailView>();
            Assert.Contains("The network will be down on Saturday from 8pm to 10pm.", Host.Run(() => Elements(page).OfType<Label>().Select(l => l.Text).ToList()));

            Host.WaitFor(() => TileShows("Alerts", "Building evacuation drill", "2") && (Queue()["ReadAlerts"]?.ToString(Newtonsoft.Json.Formatting.None) ?? "[]") == queued);
            var shown = App.Instance.Alerts.Alerts;
            Host.Idle();
            Host.Back();
            WaitForPage<AlertsView>();
            Host.WaitFor(() => App.Instance.Alerts.Alerts != shown && !App.Instance.Alerts.Alerts.Single(a => a.ID == 2).IsNew);
            Host.Back();
            WaitForPage<HomePage>();
            Assert.True(TileShows("Alerts", "Building evacuation drill", "2"));
        }

        /// <summary>
        /// The tiles themselves are checked in ShellTests.
        /// </summary>
        [Fact]
        public void The_launcher_welcomes_a_new_user_and_refreshes_their_contact_info()
        {
            SignInAlice();
            Launcher();

            Assert.False(App.Instance.Svc.FirstRun());
            Assert.Equal("Alice Nguyen", UserModel.Current.AsPerson?.Name);
        }

        /// <summary>
        /// A tile opens by its type; tiles the seed lacks (name not in it) are added as the server would send them.
        /// </summary>
        [Theory]
        [InlineData("Outlook", true, "com.microsoft.office.outlook")]
        [InlineData("Outlook", false, "https://play.google.com/store/apps/details?id=com.microsoft.office.outlook")]
        [InlineData("Staff Portal", false, "https://portal.example/")]
        [InlineData("Intranet", false, "error", ApplicationType.Website, "intranet/home")]
        [InlineData("Live Chat", false, nameof(LiveChatView))]
        [InlineData("Settings", false, nameof(SettingsView))]
        [InlineData("Feedback", false, nameof(FeedbackView))]
        [InlineData("Password Reset", false, "PasswordResetPage")]
        [InlineData("News", false, nameof(NewsView))]
        [InlineData("Alerts", false, nameof(AlertsView))]
        [InlineData("Phone Book", false, nameof(ContactsView))]
        [InlineData("Payroll", false, "error", ApplicationType.Feature, "fcgraham://payroll")]
        public void A_tile_opens_what_its_type_says(string tile, bool installed, string opens, ApplicationType type = 0, string address = null)
        {
            SignInAlice();
            var launcher = Launcher();
            if (address != null)
                Host.Run(() => launcher.Apps.Add(new AppDetailViewModel(new AppDetails { AppName = tile, AppType = type, WebsiteURl = address, FeatureUri = address })));
            if (installed)
                Host.InstalledPackages.Add(opens);

            OpenTile(tile);

            if (opens == "error")
                Dialog("Can't open icon, please report issue to IT.", "OK");
            else if (installed)
                Host.WaitFor(() => Host.StartedIntents.Any(i => i.Package == opens));
            else if (opens.StartsWith("https:"))
                Host.WaitFor(() => Host.OpenedUris.Any(u => u.ToString() == opens));
            else
                Host.WaitFor(() => Host.CurrentPage.GetType().Name == opens && Host.CurrentPage.Title == tile);
            Assert.Equal(opens.StartsWith("https:") ? 1 : 0, Host.OpenedUris.Count);
        }

        [Theory]
        [InlineData(false, HostNetwork.WiFi, "Monday - Friday 8.00am - 6.00pm")]
        [InlineData(true, HostNetwork.None, "Monday - Friday 8.00am - 6.00pm")]
        [InlineData(false, HostNetwork.None, "Monday - Friday 8.30am - 5.30pm")]
        public void Live_chat_shows_the_IT_hours_from_the_server_else_its_cache_else_built_in(bool openedBefore, HostNetwork network, string hours)
        {
            SignInAlice();
            Launcher();
            WebView chat = null;
            if (openedBefore)
            {
                OpenTile("Live Chat");
                chat = Chat(null);
                Host.Back();
                WaitForPage<HomePage>();
            }
            Host.Network = network;

            OpenTile("Live Chat");

            var html = ((HtmlWebViewSource)Chat(chat).Source).Html;
            Assert.Contains(hours, html);
            Assert.Contains("setName('Alice Nguyen')", html);
            Assert.Contains("setEmail('alice.nguyen@vellazo.example')", html);
        }

        private MainViewModel Launcher()
        {
            var launcher = (MainViewModel)WaitForPage<HomePage>().BindingContext;
            Host.WaitFor(() => !launcher.IsBusy && launcher.Apps?.Any(a => a.AppName == "Settings") == true);
            return launcher;
        }

        private void OpenTile(string name)
        {
            Launcher();
            TapRow<AppDetailViewModel>(Find<ListView>(), a => a.AppName == name);
        }

        /// <summary>
        /// Whether the launcher's tile shows just these texts after its name, as the screen would.
        /// </summary>
        private bool TileShows(string name, params string[] texts)
        {
            var home = ((NavigationPage)App.Instance.MainPage).RootPage;
            var cell = Elements(home).OfType<ListView>().Single().TemplatedItems.FirstOrDefault(c => ((AppDetailViewModel)c.BindingContext).AppName == name);
            return cell != null && Elements(((ViewCell)cell).View).OfType<Label>().Select(l => l.Text).SequenceEqual(new[] { name }.Concat(texts));
        }

        private WebView Chat(WebView before)
        {
            var page = WaitForPage<LiveChatView>();
            Host.WaitFor(() => page.Content is WebView web && web != before);
            return (WebView)page.Content;
        }

        /// <summary>
        /// The device's queue of what is to be sent when the server can be reached.
        /// </summary>
        private static JObject Queue()
        {
            try { return JObject.Parse(File.ReadAllText(Path.Combine(Host.DataDir, "files", "offlineQueue.json"))); }
            catch { return new JObject(); }
        }
    }
}
