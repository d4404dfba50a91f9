using System;
using System.Linq;
using Phone;
using Xunit;
using Xunit.Abstractions;

namespace TelraNia.Tests
{
    [Collection("Phone")]
    public class ScratchJobsA
    {
        readonly ITestOutputHelper _out;
        public ScratchJobsA(ITestOutputHelper o) => _out = o;

        [Fact]
        public void Probe()
        {
            var app = Session.ToLogin(out var login);
            Session.Run(login, "OpenCountryPicker");
            var picker = Handset.MainThread.Invoke(() => (TelraNia.ViewModels.CountrySelectorPopupViewModel)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Single().BindingContext);
            Session.Run(picker, "SearchCountries", "swed");
            Handset.MainThread.Invoke(() => picker.SelectedCountry = picker.Countries.Single());
            Session.Run(picker, "CountrySelected");
            System.Threading.Thread.Sleep(500);
            int n = Handset.Screen.Alerts.Count;
            _out.WriteLine("alerts before " + n);
            Handset.MainThread.Invoke(() => { Session.Set(login, "Mobile", "90000001"); });
            Session.Run(login, "Continue");
            System.Threading.Thread.Sleep(3000);
            foreach (var a in Handset.Screen.Alerts) _out.WriteLine("alert " + a.Title + " | " + a.Message);
            foreach (var e in Handset.MainThread.Unhandled) _out.WriteLine("unhandled " + e);
            foreach (var e in Microsoft.AppCenter.Crashes.Crashes.TrackedErrors) _out.WriteLine("crash " + e.Message);
            _out.WriteLine("top " + Session.Top(app));
        }
    }
}
