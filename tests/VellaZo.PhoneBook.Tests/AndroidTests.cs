using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using AndroidStandIn;
using VellaZo.PhoneBook.Controls;
using VellaZo.PhoneBook.Droid;
using VellaZo.PhoneBook.Droid.Renderers;
using VellaZo.PhoneBook.Renderers;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using ZENLANIX.Client.Shared.Services;
using AView = Android.Views.View;
using ExpandableListView = Android.Widget.ExpandableListView;
using RadioGroup = Android.Widget.RadioGroup;

namespace VellaZo.PhoneBook.Tests
{
    public class AndroidTests : AppTest
    {
        public AndroidTests(ServerFixture fixture) : base(fixture)
        {
        }

        static T Native<T>(Element element) where T : AView
        {
            var renderer = Host.RendererOf(element);
            return (T)renderer.GetType().GetProperty("Control").GetValue(renderer);
        }

        void OpenTile(string name)
        {
            var home = SignInAlice();
            Host.WaitFor(() => ((MainViewModel)home.BindingContext).Apps?.Count > 2);
            TapRow<AppDetailViewModel>(Find<Xamarin.Forms.ListView>(), a => a.AppName == name);
            Host.WaitFor(() => Host.CurrentPage.Title == name);
            Host.Idle();
        }

        [Fact]
        public void Signing_in_registers_the_device_for_alerts_with_its_kept_token()
        {
            SignInAlice();
            Host.WaitFor(() => Server.Devices.Count == 1);
            var device = Server.Devices.Single();
            Assert.Equal((Alice, Host.AndroidId, "Gcm"), (device.Email, device.DeviceId, device.Platform));
            Assert.Equal(device.DeviceToken, Host.Run(() => Config.GcmDeviceTokenInfo.TokenId));

            Server.Devices.Clear();
            Start();
            EnterPin(AlicePin);
            Host.WaitFor(() => Server.Devices.Count == 1);
            Assert.Equal(device, Server.Devices.Single());
            Assert.Single(Host.Log, l => l.StartsWith("gcm: token"));
        }

        [Fact]
        public void An_alert_notification_is_kept_at_start_and_raised_while_running()
        {
            Start(new Intent().PutExtra(Config.ExtraKeys_AlertId, 2L));
            Assert.Equal(2, Host.Run(() => App.Instance.LastNotifiedAlert));
            long? received = null;
            Host.Run(() => App.Instance.NewAlertReceived += (s, id) => received = id);

            Host.Deliver(new Intent(Intent.ActionMain));
            Assert.Null(received);
            Host.Deliver(new Intent().PutExtra(Config.ExtraKeys_AlertId, 3L));
            Assert.Equal(3, received);
        }

        [Fact]
        public void The_phone_book_shows_the_native_list_segments_and_search_bar()
        {
            OpenTile("Phone Book");

            var searchIcon = Host.Run(() => Host.RendererOf(Find<SearchBar>()).View.FindViewById(Forms.Context.Resources.GetIdentifier("android:id/search_mag_icon", null, null)));
            Assert.Equal(Resource.Drawable.sip_search_field, searchIcon.BackgroundResource);
            var segments = Native<RadioGroup>(Find<SegmentedView>());
            Assert.Equal(3, segments.ChildCount);
            Assert.Equal(Resource.Id.segment_all, segments.CheckedRadioButtonId);
            var list = Native<ExpandableListView>(Find<CollapsoTableView>());
            Assert.Equal(2, list.ExpandableListAdapter.GroupCount);
            Assert.False(list.IsGroupExpanded(0) || list.IsGroupExpanded(1)); // no search yet: empty groups
        }

        [Fact]
        public void Segment_buttons_select_their_filters()
        {
            OpenTile("Phone Book");
            var segments = Native<RadioGroup>(Find<SegmentedView>());

            foreach (var (id, index) in new[] { (2131361905, 2), (2131361904, 1), (2131361903, 0) })
            {
                Host.Input(() => segments.FindViewById(id).PerformClick());
                Assert.Equal(index, Find<SegmentedView>().SelectedIndex);
            }
        }

        [Fact]
        public void Tapping_a_contact_row_opens_the_person()
        {
            OpenTile("Phone Book");
            Host.Input(() => Native<RadioGroup>(Find<SegmentedView>()).FindViewById(Resource.Id.segment_favourites).PerformClick());
            var element = Find<CollapsoTableView>();
            var list = Native<ExpandableListView>(element);
            Host.WaitFor(() => list.IsGroupExpanded(0));
            var groups = Host.Run(() => element.ItemsSource.Values.ToList());
            Assert.All(groups, g => Assert.True(g.Count > 0));
            Assert.True(list.IsGroupExpanded(1));

            var group = groups.FindIndex(g => g.Any(s => s.PrimaryDetail == "George Brown"));
            Host.Input(() => list.PerformChildClick(group, groups[group].FindIndex(s => s.PrimaryDetail == "George Brown")));
            Assert.Equal("George Brown", WaitForPage<ContactPersonView>().Title);
        }

        [Fact]
        public void Settings_switches_and_picker_get_their_colours()
        {
            OpenTile("Settings");

            foreach (var toggle in Host.Run(() => Elements(Host.CurrentPage).OfType<Switch>().ToList()))
            {
                var track = (StateListDrawable)Native<Android.Widget.Switch>(toggle).TrackDrawable;
                Assert.Equal(("#FF0082ED", "#FF818181"), (((ColorDrawable)track.GetStateDrawable(0)).Color.ToString(), ((ColorDrawable)track.GetStateDrawable(2)).Color.ToString()));
            }
            var picker = Native<Android.Widget.EditText>(Find<Picker>());
            Assert.Equal(("#FF000000", "#FFFFFFFF"), (picker.TextColor.ToString(), picker.BackgroundColor.ToString()));
        }

        [Fact]
        public void Tablet_side_menu_buttons_show_their_images()
        {
            Host.Idiom = TargetIdiom.Tablet;
            SignIn(Alice, AlicePassword);
            WaitForPage<ContactsView>();
            Host.Idle();

            var menu = Host.Run(() => Elements(Host.VisiblePages.OfType<MainViewMasterDetail>().Single().Flyout).OfType<FCNavButton>().ToList());
            Assert.Equal(8, menu.Count);
            Assert.All(menu, b => Assert.NotNull(Native<Android.Widget.Button>(b).CompoundDrawables[0]));
        }

        [Fact]
        public void More_rows_are_text_cells_and_an_empty_one_takes_no_room()
        {
            Host.Platform = Device.iOS;
            SignIn(Alice, AlicePassword);
            WaitForPage<ContactsView>();
            var tabs = (MainViewTab)Host.VisiblePages.First();
            Host.Input(() => tabs.CurrentPage = tabs.Children[3]);

            var cells = Host.Run(() => Find<TableView>().Root.SelectMany(s => s).Cast<FCTextCell>().ToList());
            Assert.All(cells, c => Assert.Equal(Android.Views.ViewStates.Visible, Host.CellViewOf(c).Visibility));
            var empty = (Android.Views.ViewGroup)Host.Run(() => new FCTextCellRenderer().GetCell(new FCTextCell(), null, null, Forms.Context));
            Assert.Equal((Android.Views.ViewStates.Gone, 0), (empty.Visibility, empty.ChildCount));
        }

        [Fact]
        public void Tab_and_reorder_renderers_run_against_their_elements()
        {
            Start();
            Host.Run(() =>
            {
                var tabs = (IVisualElementRenderer)System.Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(TabsWithImagePage)));
                tabs.SetElement(new TabsWithImagePage());
                Assert.IsType<TabWithImagesRenderer>(tabs);
                var reorder = (ReorderListViewRenderer)System.Activator.CreateInstance(Registrar.Registered.GetHandlerType(typeof(CellReorderableListView)));
                reorder.SetElement(new CellReorderableListView());
                Assert.True(reorder.Control.PerformItemLongClick(2));
            });
            Assert.Contains("drag: List 2", Host.Log);
        }

        [Fact]
        public void An_empty_PIN_shows_the_device_message_box()
        {
            SignIn(Ben, BenPassword);
            EnterPin("");

            var dialog = Dialog("No PIN Set.", "OK");
            Assert.Equal("Problem [OK]", dialog.Title + " [" + string.Join("] [", dialog.Buttons) + "]");
            Assert.Empty(Host.Dialogs);
        }

        [Theory]
        [InlineData(Result.Ok, true)]
        [InlineData(Result.Canceled, false)]
        public async System.Threading.Tasks.Task The_OS_PIN_screen_result_completes_ShowPin(Result result, bool expected)
        {
            Host.OsPin = true;
            Start();
            var shown = Host.Run(() => DependencyService.Get<IDeviceSecurity>().ShowPin());
            Assert.False(shown.IsCompleted);

            Host.SetActivityResult(RequestCodes.PinRequestId, result);
            Assert.Equal(expected, await shown.WaitAsync(System.TimeSpan.FromSeconds(5)));
        }
    }
}
