using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using AndroidStandIn;
using VellaZo.PhoneBook.Droid;
using VellaZo.PhoneBook.Server;
using Xamarin.Forms;
using Xunit;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Controls;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VellaZo.PhoneBook.Tests
{
    /// <summary>
    /// The server replacement on a free port of 127.0.0.1, with the app's API root pointed at it.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public ServerHost Server { get; } = ServerHost.Start();

        public void Dispose() => Server.Stop();
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>
    /// Each test is a new device: fresh storage, the server reseeded, the app started through
    /// MainActivity under the Android stand-in and driven through its pages as a user would.
    /// </summary>
    [Collection("app")]
    public abstract class AppTest : IDisposable
    {
        public const string Alice = "alice.nguyen@vellazo.example", AlicePassword = "Password1!", AlicePin = "1234";
        public const string Ben = "ben.carter@vellazo.example", BenPassword = "Welcome1!";

        protected readonly ServerHost Server;
        private readonly string dataDir = Path.Combine(Path.GetTempPath(), "vellazo-device-" + Guid.NewGuid().ToString("N"));

        protected AppTest(ServerFixture fixture)
        {
            // The last test's device is switched off before the server forgets its tokens, so its
            // work still under way can't answer a 401 by signing out on this device.
            InactivityHandler.Stop();
            Host.Reset(dataDir);
            Server = fixture.Server;
            Server.Reset();
            Environment.SetEnvironmentVariable("VELLAZO_API_ROOT", Server.ApiRoot);
        }

        public void Dispose()
        {
            InactivityHandler.Stop();
            try { Directory.Delete(dataDir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Starts the app as Android does; a second start is the app's process starting again
        /// (its statics are dropped in the same UI work, so the old app's queued work sees only the new).
        /// </summary>
        protected void Start(Intent intent = null)
        {
            Host.Kill();
            AuthService.Instance = null;
            Authenticator.Shared = null;
            ZENLANIX.Client.Shared.GlobalSharedData.ClearCache();
            Host.Start(typeof(MainActivity), intent);
        }

        /// <summary>
        /// What the server replacement holds now.
        /// </summary>
        protected Store Store() => (Store)typeof(ServerHost).GetField("store", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server);

        protected T WaitForPage<T>() where T : Page
        {
            Host.WaitFor(() => Host.CurrentPage is T);
            return (T)Host.CurrentPage;
        }

        /// <summary>
        /// The visible element of type T on the current page matching the condition.
        /// </summary>
        protected T Find<T>(Func<T, bool> match = null) where T : Element
        {
            return Host.Run(() => Elements(Host.CurrentPage).OfType<T>().First(e => match == null || match(e)));
        }

        protected static IEnumerable<Element> Elements(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.Where(c => !(c is Page)).SelectMany(Elements))
                yield return child;
        }

        protected void Type(string placeholder, string text)
        {
            var entry = Find<Entry>(e => e.Placeholder == placeholder);
            Host.Input(() => entry.Text = text);
        }

        protected void Tap(string buttonText)
        {
            var button = Find<Button>(b => b.Text == buttonText);
            Host.Input(() => ((IButtonController)button).SendClicked());
        }

        /// <summary>
        /// Taps the first row of the list whose bound item matches.
        /// </summary>
        protected void TapRow<T>(ListView list, Func<T, bool> match)
        {
            Host.Input(() =>
            {
                var cells = list.TemplatedItems.ToList();
                var row = cells.FindIndex(c => c.BindingContext is T item && match(item));
                list.NotifyRowTapped(row, cells[row]);
            });
        }

        /// <summary>
        /// Waits for a dialog whose message holds the text, and presses its button.
        /// </summary>
        protected HostDialog Dialog(string text, string button = null)
        {
            Host.WaitFor(() => Host.Dialogs.Any(d => (d.Title + " " + d.Message).Contains(text)));
            var dialog = Host.Dialogs.Last(d => (d.Title + " " + d.Message).Contains(text));
            if (button != null)
                dialog.Press(button);
            return dialog;
        }

        protected void SignIn(string email, string password)
        {
            Start();
            WaitForPage<ZENLANIX.Client.Shared.Views.LoginPage>();
            Type("Email", email);
            Type("Password", password);
            Tap("Sign in");
        }

        /// <summary>
        /// Types a PIN on the PIN page and presses Accept.
        /// </summary>
        protected void EnterPin(string pin, string title = null)
        {
            Host.WaitFor(() => Host.CurrentPage is PinPage page && (title == null || page.Title == title));
            var pinPad = Find<PinPad>();
            Host.Input(() => pinPad.Text = pin);
            Tap("Accept");
        }

        /// <summary>
        /// Alice, who has a PIN, signs in on a new phone and reaches the launcher.
        /// </summary>
        protected Views.HomePage SignInAlice()
        {
            SignIn(Alice, AlicePassword);
            return WaitForPage<Views.HomePage>();
        }
    }
}
