using System;
using System.Linq;
using Android.Content;
using AndroidStandIn;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Droid;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ExpandableListView = Android.Widget.ExpandableListView;
using RadioButton = Android.Widget.RadioButton;
using RadioGroup = Android.Widget.RadioGroup;
using ZENLANIX.Client.Shared.Views;

namespace VellaZo.PhoneBook.Tests
{
    /// <summary>
    /// The shell App.SetMainPage shows after sign-in on each platform and idiom: the phone launcher,
    /// the Android tablet's side menu (MainViewMasterDetail) and the iOS tabs (MainViewTab, MoreView).
    /// </summary>
    public class ShellTests : AppTest
    {
        public ShellTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Theory]
        [InlineData("Android", TargetIdiom.Phone, typeof(HomePage),
            "Staff Portal,Outlook,IT Live Chat,News,Alerts,Phone Book,Feedback,Password Reset,App Settings,Live Chat,Settings")]
        [InlineData("Android", TargetIdiom.Tablet, typeof(ContactsView), "Contacts,News,Alerts,Email,Calendar,Password Reset,Feedback,Settings")]
        [InlineData("iOS", TargetIdiom.Phone, typeof(ContactsView), "Contacts,News,Alerts,More")]
        [InlineData("iOS", TargetIdiom.Tablet, typeof(EmptyDetailView), "Contacts,News,Alerts,More")]
        public void Signing_in_shows_the_shell_for_the_device(string platform, TargetIdiom idiom, Type first, string offered)
        {
            SignInOn(platform, idiom);

            Host.WaitFor(() => Offered() == offered);
            Assert.IsType(first, Host.CurrentPage);
        }

        [Theory]
        [InlineData("Contacts", typeof(ContactsView), true)]
        [InlineData("News", typeof(NewsView), false)]
        [InlineData("Alerts", typeof(AlertsView), false)]
        [InlineData("Password Reset", typeof(PasswordResetPage), false)]
        [InlineData("Feedback", typeof(FeedbackView), false)]
        [InlineData("Settings", typeof(SettingsView), false)]
        public void Side_menu_items_open_their_section(string item, Type section, bool searchVisible)
        {
            var shell = SignInOn<MainViewMasterDetail>("Android", TargetIdiom.Tablet);

            Menu(shell, "News");
            Menu(shell, item);

            Host.WaitFor(() => section.IsInstanceOfType(Host.CurrentPage));
            Assert.Equal(searchVisible, Host.Run(() => shell.SearchVisible));
            Assert.Empty(Host.Errors);
        }

        [Theory]
        [InlineData("Email", "com.android.email", "intent: android.intent.action.MAIN com.android.email android.intent.category.LAUNCHER")]
        [InlineData("Email", null, "intent: android.intent.action.MAIN android.intent.category.APP_EMAIL")]
        [InlineData("Calendar", null, "uri: content://com.android.calendar/time/")]
        public void Side_menu_opens_the_email_app_and_calendar(string item, string installed, string opened)
        {
            if (installed != null)
                Host.InstalledPackages.Add(installed);
            var shell = SignInOn<MainViewMasterDetail>("Android", TargetIdiom.Tablet);

            Menu(shell, item);

            Assert.Contains(opened, Host.Log);
        }

        [Fact]
        public void Side_menu_search_placeholder_follows_the_contacts_filter()
        {
            var shell = SignInOn<MainViewMasterDetail>("Android", TargetIdiom.Tablet);

            Filter(1);
            Assert.Equal("Search Favourites", Host.Run(() => shell.PlaceholderText));
            Filter(0);
            Assert.Equal("Search All", Host.Run(() => shell.PlaceholderText));
        }

        [Fact]
        public void Side_menu_badge_shows_the_unread_alerts_once_loaded_and_contacts_stay()
        {
            var shell = SignInOn<MainViewMasterDetail>("Android", TargetIdiom.Tablet);
            var badge = Host.Run(() => shell.FindByName<Label>("alertBadge"));

            Host.WaitFor(() => badge.Text == "3");
            Assert.IsType<ContactsView>(Host.CurrentPage);
        }

        [Theory]
        [InlineData("Android", TargetIdiom.Tablet)]
        [InlineData("iOS", TargetIdiom.Phone)]
        public void A_new_alert_notification_opens_alerts(string platform, TargetIdiom idiom)
        {
            SignInOn(platform, idiom);
            Host.WaitFor(() => Host.CurrentPage is ContactsView);

            Host.Deliver(new Intent().PutExtra(Config.ExtraKeys_AlertId, 2L));

            WaitForPage<AlertsView>();
        }

        [Theory]
        [InlineData(TargetIdiom.Phone, "Password Portal", typeof(PasswordResetPage))]
        [InlineData(TargetIdiom.Phone, "Feedback", typeof(FeedbackView))]
        [InlineData(TargetIdiom.Phone, "Settings", typeof(SettingsView))]
        [InlineData(TargetIdiom.Tablet, "Password Portal", typeof(PasswordResetPage))]
        [InlineData(TargetIdiom.Tablet, "Feedback", typeof(FeedbackView))]
        [InlineData(TargetIdiom.Tablet, "Settings", typeof(SettingsView))]
        public void More_opens_its_pages(TargetIdiom idiom, string cell, Type page)
        {
            More(idiom, cell);

            Host.WaitFor(() => page.IsInstanceOfType(Host.CurrentPage));
            Assert.Empty(Host.Errors);
        }

        [Theory]
        [InlineData("Email", "message:///")]
        [InlineData("Payroll Kiosk", "https://payroll-kiosk.example/")]
        public void More_opens_email_and_the_payroll_kiosk(string cell, string uri)
        {
            More(TargetIdiom.Phone, cell);

            Assert.Equal(uri, Host.OpenedUris.Single().ToString());
        }

        [Fact]
        public void More_opens_the_calendar_at_now()
        {
            More(TargetIdiom.Phone, "Calendar");

            var uri = Host.OpenedUris.Single().ToString();
            var seconds = (DateTimeOffset.Now - new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.Zero)).TotalSeconds;
            Assert.StartsWith("calshow:", uri);
            Assert.InRange(long.Parse(uri.Substring(8)), seconds - 5, seconds + 5);
        }

        [Theory]
        [InlineData(1, typeof(NewsStoryView))]
        [InlineData(2, typeof(AlertDetailView))]
        public void Ios_tablet_list_rows_open_in_the_detail_pane(int tab, Type detail)
        {
            var shell = SignInOn<MainViewTab>("iOS", TargetIdiom.Tablet);
            Host.Input(() => shell.CurrentPage = shell.Children[tab]);
            var list = Shown<ListView>();
            Host.WaitFor(() => list.TemplatedItems.Count > 0);

            TapRow<object>(list, _ => true);

            Host.WaitFor(() => detail.IsInstanceOfType(Host.CurrentPage));
        }

        [Fact]
        public void Ios_tablet_contact_rows_open_in_the_detail_pane()
        {
            var shell = SignInOn<MainViewTab>("iOS", TargetIdiom.Tablet);
            // Each tab's detail pane holds its own empty page.
            Assert.All(shell.Children.Cast<MasterDetailPage>(), tab => Assert.Same(tab.Detail, ((NavigationPage)tab.Detail).RootPage.Parent));
            var contacts = (XLabs.Forms.Mvvm.ViewModel)Shown<CollapsoTableView>().BindingContext;
            Host.WaitFor(() => !contacts.IsBusy);
            Filter(1);
            var rows = (ExpandableListView)Host.Run(() => ((ViewRenderer<CollapsoTableView, ExpandableListView>)Host.RendererOf(Shown<CollapsoTableView>())).Control);
            Host.WaitFor(() => rows.ExpandableListAdapter?.GetChildrenCount(0) > 1);

            Host.Input(() => rows.PerformChildClick(0, 1));

            Host.WaitFor(() => Host.CurrentPage is ContactPersonView);
        }

        private void SignInOn(string platform, TargetIdiom idiom)
        {
            Host.Platform = platform;
            Host.Idiom = idiom;
            SignIn(Alice, AlicePassword);
        }

        private T SignInOn<T>(string platform, TargetIdiom idiom) where T : Page
        {
            SignInOn(platform, idiom);
            Host.WaitFor(() => Application.Current.MainPage is T && Host.CurrentPage is BaseContentView);
            return (T)Application.Current.MainPage;
        }

        /// <summary>
        /// What the shell offers: the launcher's tiles, the side menu's items or the tabs.
        /// </summary>
        private static string Offered()
        {
            var main = Application.Current.MainPage;
            return string.Join(",", main is MainViewMasterDetail menu ? Elements(menu.Master).OfType<FCNavButton>().Select(b => b.Text)
                : main is MainViewTab tabs ? tabs.Children.Select(p => p.Title)
                : main is NavigationPage nav && nav.CurrentPage is HomePage home ? ((MainViewModel)home.BindingContext).Apps?.Select(a => a.AppName) ?? new string[0]
                : new string[0]);
        }

        /// <summary>
        /// The element of type T on the pages shown, the side menu and list panes included.
        /// </summary>
        private static T Shown<T>() where T : Element
        {
            return Host.Run(() => Host.VisiblePages.SelectMany(Elements).OfType<T>().First());
        }

        /// <summary>
        /// Taps a segment of the contacts filter: 0 All, 1 Favourites, 2 Recent.
        /// </summary>
        private static void Filter(int index)
        {
            Host.Input(() => ((RadioButton)((ViewRenderer<SegmentedView, RadioGroup>)Host.RendererOf(Shown<SegmentedView>())).Control.GetChildAt(index)).PerformClick());
        }

        private static void Menu(MainViewMasterDetail shell, string item)
        {
            Host.Run(() => ((IButtonController)Elements(shell.Master).OfType<FCNavButton>().Single(b => b.Text == item)).SendClicked());
        }

        /// <summary>
        /// Signs in with tabs on an iOS device of the idiom, opens More and taps the cell.
        /// </summary>
        private void More(TargetIdiom idiom, string cell)
        {
            var shell = SignInOn<MainViewTab>("iOS", idiom);
            Host.Input(() => shell.CurrentPage = shell.Children[3]);
            var table = Shown<TableView>();
            Host.Run(() => ((ITableViewController)table).Model.RowSelected(table.Root.SelectMany(s => s).Single(c => ((TextCell)c).Text == cell)));
        }
    }
}
