/*
 * Runs the app against a local FleetServer that is started fresh for each test on a free port, so
 * its report list starts empty. Tests log in and drive HomePage and OpenReportingPage by element
 * name. They check labels, images, toasts and the server's records, which Report seeds and Post
 * reads back without going through the app. The login relies on the vehicle and password being in
 * the vehicles file the server loads.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Phone;
using Rg.Plugins.Popup.Services;
using TalvaTia.Model;
using TalvaTia.View;
using Xamarin.Forms;
using Xunit;

namespace TalvaTia.Tests
{
    /// <summary>The jobs behind the login, against the fleet API stand-in.</summary>
    public class FleetTests : AppTest
    {
        public FleetTests()
        {
            StartFleetApi();
        }

        static string File(Image image) => ((FileImageSource)image.Source).File;

        /// <summary>
        /// Seeds a report straight into the server for a fixed vehicle, route and service; type 1
        /// opens a trip and any other type closes one.
        /// </summary>
        static void Report(string type, string km, string date) => Post("FleetReporting", new Reporting
        {
            Vehicle = "KA01AB1234", RouteNo = "12", ServiceType = "ATM", ReportingType = type, OpenCloseKm = km, ReportDate = date,
        });

        /// <summary>
        /// Order matters: completing the route entry enables the service picker, and OpenTab leaves
        /// the home page only once both route and service are set.
        /// </summary>
        void Open(string route, string service, string km)
        {
            Use("entRoute", route);
            Use("entRoute");
            Use("picker", service);
            Use("OpenTab");
            Use("entKm", km);
            Use("btnSubmit");
        }

        /// <summary>
        /// With close true it expects close mode, with the CloseTab shown and both OpenTab and the
        /// route entry hidden; with false it expects the reverse.
        /// </summary>
        void AssertCloseMode(bool close)
        {
            Assert.IsType<HomePage>(Shown);
            Assert.Equal(close, Find<Frame>("CloseTab").IsVisible);
            Assert.Equal(!close, Find<Frame>("OpenTab").IsVisible);
            Assert.Equal(!close, Find<Entry>("entRoute").IsVisible);
        }

        [Fact]
        public void LoginShowsTheVehicleInOpenMode()
        {
            LogIn("KA01AB1234", "fleet123");
            Assert.Equal("KA01AB1234", Find<Label>("txtVehicle").Text);
            Assert.Equal("South", Find<Label>("txtRegion").Text);
            Assert.Equal("Central", Find<Label>("txtBranch").Text);
            Assert.Equal("Tata", Find<Label>("txtMake").Text);
            Assert.Equal("2019", Find<Label>("txtModel").Text);
            Assert.Equal("MAT448123A1B23456", Find<Label>("txtChasis").Text);
            Assert.DoesNotContain("fleet123", app.Properties.Values);
            AssertCloseMode(false);
            Assert.False(Find<Picker>("picker").IsEnabled);
            Use("entRoute", "12");
            Use("entRoute");
            Assert.True(Find<Picker>("picker").IsEnabled);
        }

        [Fact]
        public void WrongPasswordToastsAndStaysOnLogin()
        {
            LogIn("KA01AB1234", "wrong");
            Assert.Equal("Invalid Vehicle or Password", Toast.Last);
            Assert.IsType<LoginPage>(Shown);
        }

        [Fact]
        public void StatusShowsTripsNewestFirst()
        {
            // Trace on the server: the first open becomes trip A and the close fills A as the
            // first unclosed trip. The second open is inserted at index 0 as trip B, so frame 1
            // shows B with no close and frame 2 shows A with both.
            Report("1", "100", "2026-12-01");
            Report("2", "150", "2026-12-01");
            Report("1", "200", "2026-12-02");
            LogIn("KA01AB1234", "fleet123");
            // The first child of the status icon stack takes the tap that loads the trips.
            Platform.Use(Find<StackLayout>("StatusTabIcon").Children[0]);

            Assert.True(Find<Frame>("frm1").IsVisible);
            Assert.Equal("2026-12-02", Find<Label>("frm1Opdt").Text);
            Assert.Equal("200 KM", Find<Label>("frm1Opcre").Text);
            Assert.Equal("checked.png", File(Find<Image>("OpstatusImg1")));
            Assert.Equal("", Find<Label>("frm1Clcre").Text);
            Assert.Equal("cancel.png", File(Find<Image>("ClstatusImg1")));

            Assert.True(Find<Frame>("frm2").IsVisible);
            Assert.Equal("2026-12-01", Find<Label>("frm2Opdt").Text);
            Assert.Equal("100 KM", Find<Label>("frm2Opcre").Text);
            Assert.Equal("150 KM", Find<Label>("frm2Clcre").Text);
            Assert.Equal("checked.png", File(Find<Image>("ClstatusImg2")));
            Assert.False(Find<Frame>("frm3").IsVisible);
        }

        [Fact]
        public void StatusReadsTheServerDateMonthFirstOnADayFirstPhone()
        {
            // The server's date is month-first text, and the phone's culture is day-first only
            // while the status tab loads; the label must still read month 3, day 4.
            Report("1", "100", "3/4/2026 12:00:00 AM");
            LogIn("KA01AB1234", "fleet123");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                Platform.Use(Find<StackLayout>("StatusTabIcon").Children[0]);
            }
            finally
            {
                // Restored in finally, so the culture does not carry into later tests on this
                // thread.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal("2026-03-04", Find<Label>("frm1Opdt").Text);
        }

        [Fact]
        public void LogoutAnsweredYesReturnsToLogin()
        {
            LogIn("KA01AB1234", "fleet123");
            // The y line accepts the logout confirmation that the toolbar tap raises.
            Console.SetIn(new StringReader("y\n"));
            Platform.Use(Shown.ToolbarItems[0]);
            Assert.IsType<LoginPage>(Shown);
            Assert.Empty(app.Properties);
            Assert.False(App.isLogin);
        }

        [Fact]
        public void OpenReportingNeedsRouteAndService()
        {
            LogIn("KA01AB1234", "fleet123");
            Use("OpenTab");
            Assert.Equal(Color.Red, Find<Label>("txtRouteNo").TextColor);
            Use("entRoute", "12");
            Use("OpenTab");
            Assert.Equal(Color.Red, Find<Label>("txtService").TextColor);
            Assert.IsType<HomePage>(Shown);
        }

        [Fact]
        public void OpenThenCloseReportSwitchesModes()
        {
            LogIn("KA01AB1234", "fleet123");
            // After a successful open, the home page switches to close mode and shows the route
            // and service that were sent.
            Open("12", "CIT", "100");
            Assert.Equal("Reporting submitted", Toast.Last);
            AssertCloseMode(true);
            Assert.Equal("12", Find<Label>("txtRoute").Text);
            Assert.Equal("CIT", Find<Label>("txtServiceCl").Text);
            Assert.Contains("\"OpnKM\":\"100\"", Post("FleetReportStatus", new { Vehicle = "KA01AB1234" }));

            Use("CloseTab");
            Use("entKm", "150");
            Use("btnSubmit");
            AssertCloseMode(false);
            Assert.Contains("\"ClsKM\":\"150\"", Post("FleetReportStatus", new { Vehicle = "KA01AB1234" }));
        }

        [Fact]
        public void SubmitWithoutKmFlagsItAndSendsNothing()
        {
            LogIn("KA01AB1234", "fleet123");
            // Typing empty text leaves km empty, so the submit stops at its check and the server's
            // list stays empty.
            Open("12", "ATM", "");
            Assert.Equal(Color.FromHex("#FF5959"), Find<Label>("lblKm").TextColor);
            Assert.Equal("[]", Post("FleetReportStatus", new { Vehicle = "KA01AB1234" }));
        }

        [Fact]
        public async Task SubmitWithServerGoneToastsConnectionError()
        {
            LogIn("KA01AB1234", "fleet123");
            // Stopping the server after login makes the submit's request fail; the page catches
            // the failure, toasts and closes its popup.
            await server.StopAsync();
            Open("12", "ATM", "100");
            Assert.Equal("Connection error, please try later", Toast.Last);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.IsType<OpenReportingPage>(Shown);
        }
    }
}
