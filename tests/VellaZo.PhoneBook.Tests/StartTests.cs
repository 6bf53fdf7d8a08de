using System.Linq;
using AndroidStandIn;
using Xunit;
using ZENLANIX.Client.Shared.Views;

namespace VellaZo.PhoneBook.Tests
{
    public class StartTests : AppTest
    {
        public StartTests(ServerFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void A_new_user_starts_at_the_login_page()
        {
            Start();

            WaitForPage<LoginPage>();
            Assert.Contains("start: MainActivity", Host.Log);
        }
    }
}
