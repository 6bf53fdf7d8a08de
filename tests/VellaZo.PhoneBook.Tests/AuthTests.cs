using System;
using System.Linq;
using AndroidStandIn;
using VellaZo.PhoneBook.ViewModels;
using VellaZo.PhoneBook.Views;
using VellaZo.PhoneBook.Server;
using Xamarin.Forms;
using Xunit;
using ZENLANIX.Client.Shared;
using ZENLANIX.Client.Shared.Auth;
using ZENLANIX.Client.Shared.Controls;
using ZENLANIX.Client.Shared.Views;

namespace VellaZo.PhoneBook.Tests
{
    /// <summary>
    /// Sign-in, PIN and password jobs and the rules they rest on.
    /// </summary>
    public class AuthTests : AppTest
    {
        const string BenPin = "2468";

        public AuthTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void Signing_in_needs_both_fields_and_the_right_password()
        {
            Start();
            WaitForPage<LoginPage>();
            Tap("Sign in");
            Dialog("Please enter your email and password.", "OK");
            Type("Email", Alice);
            Type("Password", "wrong");
            Tap("Sign in");
            Dialog("Incorrect email or password.", "OK");
            Type("Password", AlicePassword);
            Tap("Sign in");

            WaitForPage<HomePage>();
        }

        [Theory]
        [InlineData("", null, "No PIN Set.")]
        [InlineData("123", null, "PIN must be 4 or more numbers in length.")]
        [InlineData(BenPin, "2469", "New Pin and Confirm PIN are different!")]
        public void Setting_a_pin_refuses_empty_short_and_mismatched_entries(string pin, string confirm, string message)
        {
            SignIn(Ben, BenPassword);
            EnterPin(pin, "Enter new PIN");
            if (confirm != null)
                EnterPin(confirm, "Confirm new PIN");

            Dialog(message, "OK");
            Host.WaitFor(() => Host.CurrentPage is PinPage page && page.Title == "Enter new PIN");
        }

        [Fact]
        public void A_pin_set_at_the_first_sign_in_unlocks_a_later_start()
        {
            SignInBenAndSetPin();

            Start();
            EnterPin(BenPin, "Enter PIN");
            WaitForPage<HomePage>();
        }

        [Fact]
        public void Offline_a_later_start_takes_the_stored_pin_and_no_other()
        {
            SignInBenAndSetPin();
            Host.Network = HostNetwork.None;

            Start();
            EnterPin("1357");
            Dialog("PIN validation failed.", "OK");
            Assert.IsType<PinPage>(Host.CurrentPage);
            Assert.Equal(0, Store().FindUser(Ben).FailedPins);
            EnterPin(BenPin);

            WaitForPage<HomePage>();
        }

        [Fact]
        public void Three_wrong_pins_lock_and_the_security_questions_reset_signs_in()
        {
            SignInAlice();
            Start();
            foreach (var pin in new[] { "1111", "2222" })
            {
                EnterPin(pin, "Enter PIN");
                Dialog("Wrong PIN.", "OK");
            }
            EnterPin("3333");
            Dialog("Account Locked", "OK");

            WaitForPage<PasswordResetWithQuestionsPage>();
            Tap("Get security questions");
            Host.WaitFor(() => Elements(Host.CurrentPage).OfType<DatePicker>().Any());
            var answer = Find<Entry>(e => e.Placeholder == null);
            var date = Find<DatePicker>();
            Host.Input(() => { answer.Text = "Rex"; date.Date = new DateTime(1985, 3, 14); });
            Type("New password", "Changed1!");
            Type("Confirm new password", "Changed1!");
            Tap("Reset password");
            Dialog("Your password has been updated.", "OK");

            WaitForPage<HomePage>();
        }

        [Fact]
        public void Change_pin_on_the_settings_page_survives_a_mismatched_confirmation()
        {
            var home = SignInAlice();
            OpenTile(home, "Settings");
            WaitForPage<SettingsView>();
            Tap("Change PIN");
            EnterPin(AlicePin, "Enter Old PIN");
            EnterPin("5678", "Enter new PIN");
            EnterPin("5679", "Confirm new PIN");
            Dialog("different", "OK");
            EnterPin("5678", "Enter new PIN");
            EnterPin("5678", "Confirm new PIN");
            WaitForPage<SettingsView>();

            Start();
            EnterPin("5678", "Enter PIN");
            WaitForPage<HomePage>();
        }

        [Fact]
        public void Password_reset_from_the_launcher_needs_the_current_password()
        {
            var home = SignInAlice();
            OpenTile(home, "Password Reset");
            WaitForPage<PasswordResetPage>();
            Type("Current password", "wrong");
            Type("New password", "Changed1!");
            Type("Confirm new password", "Changed1!");
            Tap("Update password");
            Dialog("The current password is incorrect.", "OK");
            Type("Current password", AlicePassword);
            Tap("Update password");
            Dialog("Your password has been updated.", "OK");
        }

        [Fact]
        public void Input_restarts_the_idle_time_and_two_idle_minutes_bring_the_pin_page_over_the_app()
        {
            OpenTile(SignInAlice(), "Settings");
            InactivityHandler.LastActive = DateTime.Now.AddSeconds(-119);
            Host.Back();
            Assert.InRange(InactivityHandler.LastActive, DateTime.Now.AddSeconds(-5), DateTime.Now);

            InactivityHandler.LastActive = DateTime.Now.AddSeconds(-121);

            Host.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() is PinPage);
            Host.Back();
            EnterPin(AlicePin, "Enter PIN");

            Host.WaitFor(() => Application.Current.MainPage.Navigation.ModalStack.Count == 0 && Host.CurrentPage is HomePage);
        }

        [Fact]
        public void With_an_OS_PIN_a_later_start_of_a_user_no_longer_active_goes_to_sign_in()
        {
            Host.OsPin = true;
            SignInAlice();
            Store().FindUser(Alice).Active = false;

            Start();
            Dialog("Couldn't validate user.", "OK");
            WaitForPage<LoginPage>();
        }

        [Fact]
        public void A_token_the_server_no_longer_knows_signs_the_user_out()
        {
            OpenTile(SignInAlice(), "Settings");
            WaitForPage<SettingsView>();
            Server.Reset();
            var mobileData = Find<Switch>();
            Host.Input(() => mobileData.IsToggled = false);

            WaitForPage<LoginPage>();
            Assert.Null(Host.Run(() => SharedData.DeviceAuthToken));
        }

        void SignInBenAndSetPin()
        {
            SignIn(Ben, BenPassword);
            EnterPin(BenPin, "Enter new PIN");
            EnterPin(BenPin, "Confirm new PIN");
            WaitForPage<HomePage>();
        }

        void OpenTile(HomePage home, string name)
        {
            Host.WaitFor(() => ((MainViewModel)home.BindingContext).Apps?.Any(a => a.AppName == name) == true);
            TapRow<AppDetailViewModel>(Find<ListView>(), a => a.AppName == name);
        }
    }
}
