/*
 * Checks that start-up leaves the splash page at the bottom of the navigation stack and the pushed
 * login page on top.
 */
using System.Linq;
using JalraTo.Views;
using Xunit;

namespace JalraTo.Tests
{
    public class StartTests : AppHost
    {
        [Fact]
        public void TheSplashPushesTheLoginPage()
        {
            WaitFor<LoginView>();

            var stack = Top.Navigation.NavigationStack;
            Assert.IsType<SplashScreenView>(stack.First());
            Assert.IsType<LoginView>(stack.Last());
        }
    }
}
