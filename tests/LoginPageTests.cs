/*
 * Checks the login page alone: the start screen, the field checks, the password eye, the
 * forgot-password alert and an unreachable server. No FleetServer is started here, so no login in
 * these tests reaches a server.
 */
using System;
using System.IO;
using Phone;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Services;
using TalvaTia.View;
using Xamarin.Forms;
using Xunit;

namespace TalvaTia.Tests
{
    public class LoginPageTests : AppTest
    {
        [Fact]
        public void StartShowsLoginPageWithBannerForConnectivity()
        {
            var navigation = Assert.IsType<NavigationPage>(app.MainPage);
            Assert.IsType<LoginPage>(navigation.CurrentPage);
            // The expectations follow the machine's real network state, so the test holds whether
            // it runs online or offline.
            bool connected = CrossConnectivity.Current.IsConnected;
            Assert.Equal(Color.FromHex(connected ? "#fddc75" : "#fd9875"), Find<Frame>("BottumLayout").BackgroundColor);
            Assert.Equal(connected ? null : "No Internet Connection", Toast.Last);
        }

        [Fact]
        public void EmptyVehicleFlagsItsLabelAndSendsNothing()
        {
            // Without a vehicle the login stops before the busy popup and before any toast.
            Use("TxtPassword", "secret");
            Use("btnLogin");
            Assert.Equal(Color.FromHex("#FF5959"), Find<Label>("lblvh").TextColor);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.Null(Toast.Last);
        }

        [Fact]
        public void EmptyPasswordFlagsItsLabel()
        {
            Use("TxtVehicle", "KA01AB1234");
            Use("btnLogin");
            Assert.Equal(Color.FromHex("#FF5959"), Find<Label>("lblpass").TextColor);
            Assert.Equal(Color.Default, Find<Label>("lblvh").TextColor);
        }

        [Fact]
        public void EyeTapShowsAndHidesThePassword()
        {
            // The eye is the second child of the grid that holds the password entry, and each tap
            // flips IsPassword.
            var eye = (Image)((Grid)Find<Entry>("TxtPassword").Parent).Children[1];
            Platform.Use(eye);
            Assert.False(Find<Entry>("TxtPassword").IsPassword);
            Platform.Use(eye);
            Assert.True(Find<Entry>("TxtPassword").IsPassword);
        }

        [Fact]
        public void ForgotPasswordShowsTheContactNumber()
        {
            // Platform.Answer prints alerts, so the output is captured to read this one.
            var screen = new StringWriter();
            Console.SetOut(screen);
            Platform.Use(Find<StackLayout>("SubMainStack").Children[5]);
            Assert.Contains("alert: Forgot Password: Please contact +00- 5550100000", screen.ToString());
        }

        [Fact]
        public void UnreachableServerToastsConnectionError()
        {
            // The login page catches the refused connection, toasts, and stays put with no popup
            // left open.
            PointAtClosedPort();
            LogIn("KA01AB1234", "fleet123");
            Assert.Equal("Connection error in login, please try later", Toast.Last);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
            Assert.IsType<LoginPage>(Shown);
        }
    }
}
