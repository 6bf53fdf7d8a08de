using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExpandableListView = Android.Widget.ExpandableListView;
using RadioButton = Android.Widget.RadioButton;
using RadioGroup = Android.Widget.RadioGroup;
using TextView = Android.Widget.TextView;
using AndroidStandIn;
using Newtonsoft.Json;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Data;
using VellaZo.PhoneBook.Data.Models.Contacts;
using VellaZo.PhoneBook.Droid;
using VellaZo.PhoneBook.Droid.Renderers;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using XLabs.Platform.Services;
using XLabs.Platform.Services.Email;
using Xunit;

namespace VellaZo.PhoneBook.Tests
{
    public class ContactsTests : AppTest
    {
        private ContactsView contacts;

        public ContactsTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Searching_all_shows_the_servers_people_and_teams_grouped_with_counts()
        {
            OpenPhoneBook();

            Search("it");

            // The members of a found team come too; the names matching are shown, and counted.
            Shows("Employees (2 of 5)", "  Daniel Smith | Payroll (PAY)", "  Hannah Smith | Marketing & Communications (MKTG)",
                "Teams (T3) (1 of 1)", "  IT Service Desk | ITSD (My Team)");
        }

        [Fact]
        public void Favourites_are_the_users_own_and_her_team_and_the_search_box_filters_them()
        {
            OpenPhoneBook();

            Segment(1);
            Shows("Employees", "  Alice Nguyen | IT Service Desk (ITSD)", "  Ben Carter | IT Service Desk (ITSD)", "  Chloe Martin | IT Service Desk (ITSD)",
                "  George Brown | Marketing & Communications (MKTG)", "Teams (T3)", "  IT Service Desk | ITSD (My Team)", "  Payroll | PAY");

            Host.Input(() => In<SearchBar>().Text = "ca");
            Shows("Employees", "  Ben Carter | IT Service Desk (ITSD)", "Teams (T3)");
        }

        [Fact]
        public void Recents_are_the_people_and_teams_opened_and_the_search_box_filters_them()
        {
            OpenPhoneBook();
            Segment(1);
            Open("Payroll");
            Host.Back();
            Open("Ben Carter");
            Host.Back();

            Segment(2);
            // A person's team comes into the recents with them.
            Shows("Employees", "  Ben Carter | IT Service Desk (ITSD)", "Teams (T3)", "  IT Service Desk | ITSD (My Team)", "  Payroll | PAY");

            Host.Input(() => In<SearchBar>().Text = "pay");
            Shows("Employees", "Teams (T3)", "  Payroll | PAY");
        }

        [Fact]
        public void The_person_page_emails_dials_and_keeps_the_favourite_and_the_recent_on_the_server()
        {
            OpenPhoneBook();
            Search("george");
            Open("George Brown");
            var page = WaitForPage<ContactPersonView>();
            Assert.Equal(new[] { "George Brown", "Marketing Manager", "Marketing & Communications" }, Elements(page).OfType<Label>().Select(l => l.Text));

            TapRow<ContactMethod>(Find<ListView>(), m => m.Method == "Email");
            TapRow<ContactMethod>(Find<ListView>(), m => m.Method == "Phone");
            Tap("Remove from favourites");
            Find<Button>(b => b.Text == "Add to favourites");

            Assert.Equal("george.brown@vellazo.example", EmailService.Drafts.Last()[0]);
            Assert.Equal("0400300107", PhoneService.Dialled.Last());
            OpenPhoneBook(again: true);
            Segment(1);
            Shows("Employees", "  Alice Nguyen | IT Service Desk (ITSD)", "  Ben Carter | IT Service Desk (ITSD)", "  Chloe Martin | IT Service Desk (ITSD)",
                "Teams (T3)", "  IT Service Desk | ITSD (My Team)", "  Payroll | PAY");
            Segment(2);
            Shows("Employees", "  George Brown | Marketing & Communications (MKTG)", "Teams (T3)");
        }

        [Fact]
        public void The_team_page_opens_members_dials_and_toggles_the_favourite()
        {
            OpenPhoneBook();
            Segment(1);
            // A favourite team's members come with the user's info on a new device.
            Open("Payroll");
            Assert.Equal(new[] { "Daniel", "Emma" }, Host.Run(() => ((List<Person>)Find<ListView>(l => l.ItemsSource is List<Person>).ItemsSource).Select(p => p.FirstName).OrderBy(n => n)));
            Host.Back();
            Open("IT Service Desk");

            TapRow<ContactMethod>(Find<ListView>(), m => m.Method == "Phone");
            Assert.Equal("0290001000", PhoneService.Dialled.Last());
            Tap("Add to favourites");
            Find<Button>(b => b.Text == "Remove from favourites");
            TapRow<Person>(Find<ListView>(l => l.ItemsSource is List<Person>), p => p.FirstName == "Chloe");
            Assert.Equal("Chloe Martin", WaitForPage<ContactPersonView>().Title);
            Recent("Chloe Martin");

            Host.Back();
            WaitForPage<ContactTeamView>();
            Host.Back();
            Segment(2);
            Shows("Employees", "  Chloe Martin | IT Service Desk (ITSD)", "Teams (T3)", "  IT Service Desk | ITSD (My Team)", "  Payroll | PAY");

            OpenPhoneBook(again: true);
            Segment(1);
            Open("IT Service Desk");
            Find<Button>(b => b.Text == "Remove from favourites");
        }

        [Theory]
        [InlineData(HostNetwork.None, "True")]
        [InlineData(HostNetwork.Mobile, "False")]
        [InlineData(HostNetwork.WiFi, "True")]
        public void Without_usable_network_or_server_the_search_asks_then_searches_the_cache(HostNetwork network, string contactsOnMobile)
        {
            OpenPhoneBook();
            Host.Run(() => App.Instance.Svc.SaveSetting("DownloadContactsUsingMobileData", contactsOnMobile));
            Host.Network = network;
            if (network == HostNetwork.WiFi)
                System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://127.0.0.1:9"); // the server can't be reached

            Search("car");
            Dialog("Offline Search", "No");
            Shows("Employees", "Teams (T3)");

            Search("car");
            Dialog("Offline Search", "Yes");
            Shows("Employees (1 of 1)", "  Ben Carter | IT Service Desk (ITSD)", "Teams (T3)");
        }

        [Fact]
        public void A_search_caches_each_found_person_once_and_unlinks_the_members_a_found_team_no_longer_has()
        {
            OpenPhoneBook();
            Search("marketing");
            Shows("Employees", "Teams (T3) (1 of 1)", "  Marketing & Communications | MKTG");
            Assert.Equal(new[] { 106L, 107, 108 }, Host.Run(() => App.Instance.Svc.GetTeamMembers(3).Select(p => p.ID).OrderBy(id => id)));

            foreach (var person in Store().People.Where(p => p.TeamId == 2))
                person.TeamId = 3;
            Search("payroll");
            Shows("Employees", "Teams (T3) (1 of 1)", "  Payroll | PAY");
            Assert.Empty(Host.Run(() => App.Instance.Svc.GetTeamMembers(2)));
        }

        [Fact]
        public void Collapsing_a_group_fades_only_the_rows_it_shows()
        {
            OpenPhoneBook();
            Search("it");
            Shows("Employees (2 of 5)", "  Daniel Smith | Payroll (PAY)", "  Hannah Smith | Marketing & Communications (MKTG)",
                "Teams (T3) (1 of 1)", "  IT Service Desk | ITSD (My Team)");

            // A row of the employees scrolled away is recycled for the team.
            var adapter = Host.Run(() => Expando().ExpandableListAdapter);
            var row = Host.Run(() => adapter.GetChildView(0, 0, false, null, Expando()));
            Host.Run(() => adapter.GetChildView(1, 0, true, row, Expando()));
            Host.Input(() => Expando().PerformGroupClick(0));

            Host.WaitFor(() => !Expando().IsGroupExpanded(0));
            Assert.Equal(1, row.Alpha);
        }

        [Fact]
        public void Groups_follow_the_stored_contact_group_order()
        {
            OpenPhoneBook();
            Host.Run(() => { App.Instance.Svc.SaveSetting("ContactGroup-0", "Teams (T3)"); App.Instance.Svc.SaveSetting("ContactGroup-1", "Employees"); });

            Search("it");

            Shows("Teams (T3) (1 of 1)", "  IT Service Desk | ITSD (My Team)", "Employees (2 of 5)", "  Daniel Smith | Payroll (PAY)",
                "  Hannah Smith | Marketing & Communications (MKTG)");
        }

        [Fact]
        public void Offline_favourites_and_recents_are_queued_as_people_and_teams_and_sent_at_the_next_start()
        {
            OpenPhoneBook();
            Host.Network = HostNetwork.None;
            Segment(1);
            Open("Payroll");
            Host.Back();
            Open("George Brown");
            Tap("Remove from favourites");

            var queue = Queue();
            Assert.Equal(new[] { "Team 2", "Person 107" }, queue.RecentContacts.Select(c => c.GetType().Name + " " + c.ID));
            Assert.Equal(new[] { "Person 107 False" }, queue.FavouriteContacts.Select(c => c.GetType().Name + " " + c.ID + " " + c.IsFavourite));

            Host.Network = HostNetwork.WiFi;
            Restart();
            Host.WaitFor(() => !Queue().RecentContacts.Any() && !Queue().FavouriteContacts.Any());
        }

        [Fact]
        public void On_an_iOS_tablet_a_contact_opens_in_the_tab_shells_detail_pane()
        {
            Host.Platform = Device.iOS;
            Host.Idiom = TargetIdiom.Tablet;
            SignIn(Alice, AlicePassword);
            Host.WaitFor(() => Host.VisiblePages.OfType<ContactsView>().Any());
            UseContacts(Host.Run(() => Host.VisiblePages.OfType<ContactsView>().First()));

            Segment(1);
            Open("George Brown");

            Assert.IsType<ContactPersonView>(Host.CurrentPage);
            Assert.Contains(contacts, Host.VisiblePages);
        }

        /// <summary>
        /// Alice signs in on a new phone, or unlocks the app started again, and opens the Phone Book tile.
        /// </summary>
        private void OpenPhoneBook(bool again = false)
        {
            var home = again ? Restart() : SignInAlice();
            Host.WaitFor(() => ((MainViewModel)home.BindingContext).Apps?.Any(a => a.AppName == "Phone Book") == true);
            TapRow<AppDetailViewModel>(Find<ListView>(), a => a.AppName == "Phone Book");
            UseContacts(WaitForPage<ContactsView>());
        }

        private void UseContacts(ContactsView page)
        {
            contacts = page;
            Host.WaitFor(() => Host.RendererOf(page.ContactList) != null && !((XLabs.Forms.Mvvm.ViewModel)page.BindingContext).IsBusy);
        }

        private T In<T>() where T : Element => Host.Run(() => Elements(contacts).OfType<T>().First());

        private HomePage Restart()
        {
            Start();
            EnterPin(AlicePin);
            return WaitForPage<HomePage>();
        }

        private static OfflineQueue Queue() =>
            JsonConvert.DeserializeObject<OfflineQueue>(File.ReadAllText(Path.Combine(Host.DataDir, "files", "offlineQueue.json")));

        private void Search(string text)
        {
            var bar = In<SearchBar>();
            Host.Input(() => { bar.Text = text; ((ISearchBarController)bar).OnSearchButtonPressed(); });
        }

        private void Segment(int index)
        {
            var radios = (RadioGroup)((SegmentedControlRenderer)Host.RendererOf(In<SegmentedView>())).Control;
            Host.Input(() => ((RadioButton)radios.GetChildAt(index)).PerformClick());
        }

        private ExpandableListView Expando() => ((ExpandableListViewRenderer)Host.RendererOf(contacts.ContactList)).Control;

        /// <summary>
        /// The contact list as the renderer shows it: each group's heading and count, then the rows
        /// of the expanded groups, with their places.
        /// </summary>
        private List<(string Text, int Group, int Row)> Rows()
        {
            var list = Expando();
            var adapter = list.ExpandableListAdapter;
            var rows = new List<(string, int, int)>();
            for (int g = 0; g < adapter.GroupCount; g++)
            {
                var header = adapter.GetGroupView(g, true, null, list);
                rows.Add(((Text(header, Resource.Id.heading) + " " + Text(header, Resource.Id.summary)).Trim(), g, -1));
                for (int c = 0; list.IsGroupExpanded(g) && c < adapter.GetChildrenCount(g); c++)
                {
                    var row = adapter.GetChildView(g, c, false, null, list);
                    rows.Add(("  " + Text(row, Resource.Id.description) + " | " + Text(row, Resource.Id.description_summary), g, c));
                }
            }
            return rows;
        }

        private static string Text(Android.Views.View view, int id) => view.FindViewById<TextView>(id).Text;

        private void Shows(params string[] lines)
        {
            try { Host.WaitFor(() => Rows().Select(r => r.Text).SequenceEqual(lines), 5000); } catch (TimeoutException) { }
            Assert.Equal(lines, Host.Run(() => Rows().Select(r => r.Text)));
        }

        /// <summary>
        /// Taps the row of the contact once it shows, as a user would, and waits for its page and
        /// for it to be among the recents.
        /// </summary>
        private void Open(string name)
        {
            Host.WaitFor(() => Rows().Any(r => r.Text.StartsWith("  " + name + " |")));
            Host.Run(() => Rows().Where(r => r.Text.StartsWith("  " + name + " |")).Select(r => Expando().PerformChildClick(r.Group, r.Row)).First());
            Host.WaitFor(() => Host.CurrentPage.Title == name);
            Recent(name);
        }

        private static void Recent(string name) => Host.WaitFor(() =>
            App.Instance.Svc.GetLocalRecentContacts() is var r && (r.People.Any(p => p.Name == name) || r.Teams.Any(t => t.Name == name)));
    }
}
