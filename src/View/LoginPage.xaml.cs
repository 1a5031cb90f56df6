/*
 * Login screen that checks the vehicle and password entries, posts them as JSON with Basic
 * authorization to the ValidateUser endpoint, and on success copies the returned user's fields
 * into Application.Current.Properties before pushing HomePage. Connectivity changes recolor the
 * bottom layout and show toasts through the iMessage dependency service. A popup is pushed as a
 * busy indicator before the request and popped on each outcome.
 */
using Newtonsoft.Json;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TalvaTia.Model;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvaTia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Request body; Json.NET serializes it to an object with Vehicle and Password properties.
        /// </summary>
        public class UserEntry
        {
            public string Vehicle { get; set; }
            public string Password { get; set; }
        }

        public LoginPage()
        {
            // InitializeComponent must run first because Connectivity and Init use the XAML-named
            // controls.
            InitializeComponent();
            Connectivity();
            Init();
            // Later online/offline changes go to Current_ConnectivityChanged; the startup state is
            // handled once by Connectivity above.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
        }

        void Init()
        {
            TxtVehicle.Focus();
            // Enter on the vehicle field moves to the password field, and Enter there runs the
            // same handler as the login button.
            TxtVehicle.Completed += (s, e) =>
            {
                TxtPassword.Focus();
            };
            TxtPassword.Completed += (s, e) =>
            {
                LoginBtn_Clicked(s, e);
            };
        }

        void Connectivity()
        {
            // Only the offline case is handled at startup; when online the layout keeps its XAML
            // color.
            if (CrossConnectivity.Current.IsConnected == false)
            {
                BottumLayout.BackgroundColor = Color.FromHex("#fd9875");
                string Message = "No Internet Connection";
                DependencyService.Get<iMessage>().LongTime(Message);
            }
        }

     

        void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                BottumLayout.BackgroundColor = Color.FromHex("#fed402");
                string Message = "Internet Connected";
                DependencyService.Get<iMessage>().ShortTime(Message);
            }
            else
            {
                BottumLayout.BackgroundColor = Color.FromHex("#fd9875");
                string Message = "No Internet Connection";
                DependencyService.Get<iMessage>().LongTime(Message);
            }
        }

        async void LoginBtn_Clicked(object sender, EventArgs e)
        {
            string txtVehicle = TxtVehicle.Text;
            string txtPass = TxtPassword.Text;
            // These are written before any check, so they hold whatever was typed even when
            // validation or the request fails.
            Application.Current.Properties["usrVehicle"] = txtVehicle;
            App.usrPassword = txtPass;

            // Null and empty both count as missing. The password is checked only once the vehicle
            // is present, and that branch also resets the vehicle label color.
            if (txtVehicle == null || txtVehicle == "")
            {
                lblvh.TextColor = Color.FromHex("#FF5959");
                TxtVehicle.Focus();
            }

            else if (txtPass == null || txtPass == "")
            {
                lblvh.TextColor = Color.Default;
                lblpass.TextColor = Color.FromHex("#FF5959");
                TxtPassword.Focus();
            }
            else
            {
                // Every path inside the try and catch pops this popup, so it never stays on screen
                // after the request ends.
                await PopupNavigation.Instance.PushAsync(new PopupView(), true);
                HttpClient client = new HttpClient();

                //Credentials  
                var model = new UserEntry()
                {
                    Vehicle = txtVehicle,
                    Password = txtPass,
                };

                try
                {
                    // A response body larger than 256000 bytes makes PostAsync throw, which lands
                    // in the catch below.
                    client.MaxResponseContentBufferSize = 256000;
                    Uri uri = new Uri(string.Format(WebApi.StrApiBaseUrl
                        + "/api/FLeetApp/ValidateUser", string.Empty));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                            WebApi.strBasicAuth);

                    //HTTP POST
                    var json = JsonConvert.SerializeObject(model);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    HttpResponseMessage response = await client.PostAsync(uri, content);

                    // A non-success status such as 401 shows the invalid-credentials toast; only
                    // thrown exceptions reach the catch.
                    if (response.IsSuccessStatusCode)
                    {
                        App.isLogin = true;
                        var jsonResponse = await response.Content.ReadAsStringAsync();

                        // The body is expected to be a JSON array, and only its first element is
                        // read. An empty array or a null field makes the indexing or ToString
                        // throw, which the catch reports as a connection error and which resets
                        // isLogin to false.
                        var users = JsonConvert.DeserializeObject<List<UserCred>>(jsonResponse);
                        //Write Data in Device
                        Application.Current.Properties["Vehicle"] = users[0].Vehicle.ToString();
                        Application.Current.Properties["RegionId"] = users[0].RegionId.ToString();
                        Application.Current.Properties["BranchId"] = users[0].BranchId.ToString();
                        Application.Current.Properties["Region"] = users[0].RegionName.ToString();
                        Application.Current.Properties["Branch"] = users[0].BranchName.ToString();
                        Application.Current.Properties["Make"] = users[0].Make.ToString();
                        Application.Current.Properties["Mfyear"] = users[0].MfYear.ToString();
                        Application.Current.Properties["ChesisNo"] = users[0].ChesisNo.ToString();
                        Application.Current.Properties["Reporting"] = users[0].ReportingType.ToString();
                        Application.Current.Properties["RouteNum"] = users[0].RouteNum.ToString();
                        Application.Current.Properties["ServiceType"] = users[0].ServiceType.ToString();
                        Application.Current.Properties["CreatedDate"] = users[0].CreatedDateTime.ToString();

                        // HomePage is pushed before the popup is popped, so the popup covers the
                        // navigation.
                        await Navigation.PushAsync(new HomePage());
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                    else
                    {
                        string Message = "Invalid Vehicle or Password";
                        DependencyService.Get<iMessage>().LongTime(Message);
                        await PopupNavigation.Instance.PopAsync(true);
                    }
                }
                catch (Exception)
                {
                    App.isLogin = false;
                    string Message = "Connection error in login, please try later";
                    DependencyService.Get<iMessage>().LongTime(Message);
                    await PopupNavigation.Instance.PopAsync(true);
                }
                // Reached after both the success and the failure path, because the catch does not
                // rethrow.
                client.Dispose();
            }
        }

        async void FPTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await DisplayAlert("Forgot Password", "Please contact +00- 5550100000 with your registered mobile number for new password.", "Ok");
        }

        void FlipPassword_Tapped(object sender, EventArgs e)
        {
            // Each tap flips the entry between masked and plain text.
            TxtPassword.IsPassword = !TxtPassword.IsPassword;
        }
    }
}
