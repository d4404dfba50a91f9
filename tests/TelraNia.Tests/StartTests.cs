/*
 * After resetting the session and launching the app, waits up to thirty seconds for the main page
 * to become a navigation container. It then reads that container's current page on the main thread
 * and expects the boarding view.
 */
using System;
using FreshMvvm;
using Phone;
using TelraNia.Views;
using Xunit;

namespace TelraNia.Tests
{
    [Collection("Phone")]
    public class StartTests
    {
        [Fact]
        public void StartWithoutStoredTokenShowsBoardingNavigation()
        {
            Session.Reset();
            var app = Session.Launch();

            Assert.True(Handset.WaitUntil(() => app.MainPage is FreshNavigationContainer, TimeSpan.FromSeconds(30)));
            Assert.IsType<BoardingView>(Handset.MainThread.Invoke(() => ((FreshNavigationContainer)app.MainPage).CurrentPage));
        }
    }
}
