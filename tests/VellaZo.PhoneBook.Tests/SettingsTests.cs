using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AndroidStandIn;
using Newtonsoft.Json.Linq;
using VellaZo.PhoneBook.Server;
using VellaZo.PhoneBook.Services;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using Xunit;

namespace VellaZo.PhoneBook.Tests
{
    /// <summary>
    /// Settings, feedback, the email page and the sync after sign-in.
    /// </summary>
    public class SettingsTests : AppTest
    {
        public SettingsTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Settings_are_saved_sent_and_followed_by_search_and_network_rules()
        {
            Home();
            OpenTile("Settings");
            var page = WaitForPage<SettingsView>();
            var switches = Host.Run(() => Elements(page).OfType<Switch>().ToList());
            var picker = Find<Picker>();
            Host.Input(() => switches[0].IsToggled = false);
            Host.Input(() => picker.SelectedIndex = 1);

            Host.WaitFor(() => ServerSetting("ContactGroup-0") == "Teams (T3)" && ServerSetting("DownloadContactsUsingMobileData") == "False");
            Assert.Equal("Teams (T3)", Setting("ContactGroup-0"));
            Assert.Equal("Employees", Setting("ContactGroup-1"));
            Assert.Equal("False", Setting("DownloadContactsUsingMobileData"));

            Host.Network = HostNetwork.None;
            Host.Input(() => switches[2].IsToggled = false);
            Assert.Equal("False", Setting("DownloadAlertsUsingMobileData"));
            Assert.NotEqual("False", ServerSetting("DownloadAlertsUsingMobileData"));

            Host.Back();
            Host.Network = HostNetwork.WiFi;
            WaitForPage<HomePage>();
            OpenTile("Phone Book");
            var contacts = WaitForPage<ContactsView>();
            Search("a");
            Host.WaitFor(() => Host.Run(() => contacts.ContactList.ItemsSource.Values.Sum(v => v.Count) > 0));
            var headings = Host.Run(() => contacts.ContactList.ItemsSource.Keys.Select(k => k.Heading).ToList());
            Assert.Equal(new[] { "Teams (T3)", "Employees" }, headings);

            // Contacts may no longer use mobile data, so on mobile the search offers the cache.
            Host.Network = HostNetwork.Mobile;
            Search("ben");
            Dialog("Offline Search", "No");
        }

        /// <summary>
        /// Whether a download of the category may go to the server, by network and by the
        /// category's mobile-data switch (Settings always may, when there is a network).
        /// </summary>
        [Theory]
        [InlineData(DataUsageCategory.Settings, HostNetwork.Mobile, "False", true)]
        [InlineData(DataUsageCategory.Settings, HostNetwork.None, "True", false)]
        [InlineData(DataUsageCategory.Contacts, HostNetwork.Mobile, "False", false)]
        [InlineData(DataUsageCategory.Contacts, HostNetwork.Mobile, "True", true)]
        [InlineData(DataUsageCategory.News, HostNetwork.Mobile, "False", false)]
        [InlineData(DataUsageCategory.News, HostNetwork.WiFi, "False", true)]
        [InlineData(DataUsageCategory.Alerts, HostNetwork.Mobile, "False", false)]
        [InlineData(DataUsageCategory.Alerts, HostNetwork.Mobile, "True", true)]
        public void Mobile_data_rules_per_category(DataUsageCategory category, HostNetwork network, string allowMobile, bool online)
        {
            Start();
            WaitForPage<ZENLANIX.Client.Shared.Views.LoginPage>();
            Host.Network = HostNetwork.None;
            foreach (var flag in new[] { "Contacts", "News", "Alerts" })
                Ui(() => App.Instance.Svc.SaveSetting($"Download{flag}UsingMobileData", allowMobile));

            Host.Network = network;
            var check = typeof(PhoneBookSvc).GetMethod("CheckNetworkStatus", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(online, (bool)Host.Run(() => check.Invoke(App.Instance.Svc, new object[] { category })));
        }

        [Fact]
        public void Feedback_goes_out_by_email_then_clears_and_returns()
        {
            Home();
            OpenTile("Feedback");
            var vm = (FeedbackViewModel)WaitForPage<FeedbackView>().BindingContext;
            var picker = Find<Picker>();
            var thumbs = Find<Switch>();
            Host.Input(() => picker.SelectedItem = "News");
            Host.Input(() => thumbs.IsToggled = false);
            Write("The news page is slow");
            Tap("Send");

            Dialog("Email Sent", "OK");
            WaitForPage<HomePage>();
            var mail = Server.Outbox.Single();
            Assert.Equal("News - 1.0 - Thumbs DOWN", mail.Subject);
            Assert.Equal("The news page is slow", mail.Body);
            Assert.Equal(Alice, mail.From);
            Assert.Equal("", vm.Comments);
        }

        [Fact]
        public void Feedback_that_cannot_be_sent_shows_the_fault_and_keeps_the_comments()
        {
            Home();
            OpenTile("Feedback");
            var vm = (FeedbackViewModel)WaitForPage<FeedbackView>().BindingContext;
            Write("Hello");
            Environment.SetEnvironmentVariable("VELLAZO_API_ROOT", "https://127.0.0.1:1/umbraco/api/");
            Tap("Send");

            var dialog = Dialog("Couldn't send email", "OK");
            Assert.Contains("refused", dialog.Message);
            Assert.IsType<FeedbackView>(Host.CurrentPage);
            Assert.Equal("Hello", vm.Comments);
            Assert.True(vm.SendCommand.CanExecute(null));
        }

        /// <summary>
        /// No menu opens the email page: it is reached as the app's navigation would push it.
        /// </summary>
        [Fact]
        public void Email_page_sends_through_the_server_once_every_field_holds_text()
        {
            var home = Home();
            Host.Run(() => ((MainViewModel)home.BindingContext).Navigation.PushAsync<EmailContactViewModel>());
            WaitForPage<EmailContact>();
            var send = Find<Button>(b => b.Text == "Send");
            Type("To", Ben);
            Type("Subject", "Lunch");
            Assert.False(send.IsEnabled);
            Write("Friday?");
            Assert.True(send.IsEnabled);
            Tap("Send");

            Dialog("Email Sent", "OK");
            WaitForPage<HomePage>();
            Assert.Equal(new SentMail(Ben, "Lunch", "Friday?", Alice), Server.Outbox.Single());
        }

        /// <summary>
        /// Enabled with all three (the test above); blank or missing text in any one disables it.
        /// </summary>
        [Theory]
        [InlineData("", "Hi", "Body")]
        [InlineData("a@b.example", " ", "Body")]
        [InlineData("a@b.example", "Hi", null)]
        public void Email_send_is_disabled_while_a_field_is_blank(string to, string subject, string body)
        {
            var vm = new EmailContactViewModel { To = to, Subject = subject, Body = body };

            Assert.False(vm.SendEmailCommand.CanExecute(null));
        }

        [Fact]
        public void Changes_queued_offline_are_sent_and_dequeued_after_the_next_sign_in()
        {
            Home();
            QueueOfflineChanges(103);
            Assert.Equal("False", (string)QueueFile()["Settings"]["DownloadAlertsUsingMobileData"]);

            Host.Network = HostNetwork.WiFi;
            Server.Devices.Clear();
            Start();
            EnterPin(AlicePin);
            Loaded(WaitForPage<HomePage>());

            Host.WaitFor(() => QueueFile() is JObject q && !q["FavouriteContacts"].Any() && !q["RecentContacts"].Any()
                && !q["ReadAlerts"].Any() && !q["ReadStories"].Any() && !q["Settings"].Any());
            // The setting changed offline wins over the server's older value, on both.
            Assert.Equal("False", ServerSetting("DownloadAlertsUsingMobileData"));
            Assert.Equal("False", Setting("DownloadAlertsUsingMobileData"));
            var user = ServerUser();
            Assert.Contains(3L, user.FavouriteTeams);
            Assert.Contains(103L, user.RecentPeople.Keys);
            Assert.Contains(2L, user.ReadNews);
            Assert.Equal(19, Store().News.Single(n => n.ID == 2).TotalNumberOfViews);
            Assert.Contains(2L, user.ReadAlerts);
        }

        /// <summary>
        /// On mobile data with news kept to WiFi (Alice's setting) and alerts too (the queued one),
        /// story and alert reads wait; a contact the server does not know is refused and stays
        /// queued, while the rest leave the queue.
        /// </summary>
        [Fact]
        public void Queue_upload_keeps_what_the_rules_hold_back_or_the_server_refuses()
        {
            Home();
            QueueOfflineChanges(999);

            Host.Network = HostNetwork.Mobile;
            Server.Devices.Clear();
            Start();
            EnterPin(AlicePin);
            Loaded(WaitForPage<HomePage>());

            Host.WaitFor(() => QueueFile() is JObject q && !q["FavouriteContacts"].Any() && !q["Settings"].Any());
            var queue = QueueFile();
            Assert.Equal(999, (long)queue["RecentContacts"].Single()["ID"]);
            Assert.Equal(2, (int)queue["ReadStories"]["2"]);
            Assert.Equal(2, (long)queue["ReadAlerts"].Single());
            Assert.Empty(ServerUser().ReadNews);
        }

        /// <summary>
        /// Offline, through the service calls the pages make: a setting changed, team 3 made a
        /// favourite, the person opened (a recent), story 2 read twice and alert 2 read.
        /// </summary>
        private void QueueOfflineChanges(long personId)
        {
            Host.Network = HostNetwork.None;
            var svc = App.Instance.Svc;
            Ui(() => svc.SaveSetting("DownloadAlertsUsingMobileData", "False"));
            var team = svc.GetTeam(3);
            team.IsFavourite = true;
            Ui(() => svc.UpdateFavourite(team));
            var person = svc.GetPerson(personId) ?? new Data.Models.Contacts.Person { ID = personId };
            Ui(() => svc.AddToRecent(person));
            Ui(async () =>
            {
                var story = (await svc.GetNewsStories()).Single(s => s.ID == 2);
                await svc.ReadStory(story);
                await svc.ReadStory(story);
                await svc.ReadAlert((await svc.GetAlerts()).Single(a => a.ID == 2));
            });
        }

        private static void Ui(Func<Task> work) => Host.Run(work).Wait();

        /// <summary>
        /// Alice on the launcher once her settings are pulled, her contacts, alerts, news and tiles
        /// loaded and the device registered: no request is left out to meet the next test's server.
        /// </summary>
        private HomePage Home() => Loaded(SignInAlice());

        private HomePage Loaded(HomePage home)
        {
            Host.WaitFor(() => ((MainViewModel)home.BindingContext).Apps?.Count > 2 && Server.Devices.Count > 0
                && Setting("DownloadNewsUsingMobileData") == "False");
            return home;
        }

        private void OpenTile(string name) => TapRow<AppDetailViewModel>(Find<ListView>(), a => a.AppName == name);

        private void Search(string text)
        {
            var bar = Find<SearchBar>();
            Host.Input(() => { bar.Text = text; ((ISearchBarController)bar).OnSearchButtonPressed(); });
        }

        private void Write(string text)
        {
            var editor = Find<Editor>();
            Host.Input(() => editor.Text = text);
        }

        private static string Setting(string key) => App.Instance.Svc.GetSetting(key, null);

        private User ServerUser() => Store().FindUser(Alice);

        private string ServerSetting(string key) => ServerUser().Settings.GetValueOrDefault(key);

        private static JObject QueueFile()
        {
            try
            {
                return JObject.Parse(File.ReadAllText(Path.Combine(Host.DataDir, "files", "offlineQueue.json")));
            }
            catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }
    }
}
