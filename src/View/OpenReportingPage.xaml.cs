/*
 * Sends one open or close report for the vehicle to the fleet API's FleetReporting endpoint.
 * Vehicle, route, service, RegionId and BranchId all come from Application.Current.Properties,
 * which must already hold them when the page is built and when it is submitted. A submit with a km
 * value posts the Reporting model as JSON while a busy popup shows. A success reply sets
 * App.isReported and pushes a HomePage, while any other reply or an exception only toasts and
 * leaves the user on this page.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using TalvaTia.Model;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvaTia.View
{
    /// <summary>
    /// Reports the opening of the vehicle; CloseReportingPage reuses it for the closing.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenReportingPage : ContentPage
    {
        readonly int reportingType;
        /// <summary>
        /// Read once when the page is built, so later changes to the properties never reach this
        /// page's report.
        /// </summary>
        readonly string routeNo;
        readonly string serviceType;

        public OpenReportingPage() : this(ReportingStatus.Open, "TypeServiceOpnTap")
        {
        }

        /// <summary>
        /// serviceKey names the property that holds the service type, which lets the close page
        /// read a different key than the open page.
        /// </summary>
        protected OpenReportingPage(int reportingType, string serviceKey)
        {
            InitializeComponent();
            this.reportingType = reportingType;
            routeNo = Application.Current.Properties["RouteNum"].ToString();
            serviceType = Application.Current.Properties[serviceKey].ToString();
            txtVehicle.Text = "Vehicle No: " + Application.Current.Properties["Vehicle"];
            txtRoute.Text = "Route No: " + routeNo;
            txtService.Text = "Type of Service: " + serviceType;
        }

        async void Submit_Clicked(object sender, EventArgs e)
        {
            string km = entKm.Text;
            // A null or empty km colors its label and returns before the popup or any request; a
            // later valid submit puts the color back.
            if (km == null || km == "")
            {
                lblKm.TextColor = Color.FromHex("#FF5959");
                entKm.Focus();
                return;
            }
            lblKm.TextColor = Color.Default;
            await PopupNavigation.Instance.PushAsync(new PopupView(), true);
            HttpClient client = new HttpClient();
            var model = new Reporting()
            {
                RegionId = Application.Current.Properties["RegionId"].ToString(),
                BranchId = Application.Current.Properties["BranchId"].ToString(),
                Vehicle = Application.Current.Properties["Vehicle"].ToString(),
                RouteNo = routeNo,
                ServiceType = serviceType,
                ReportingType = reportingType.ToString(),
                OpenCloseKm = km,
                Remarks = entRemarks.Text,
                ReportDate = DateTime.Now.ToString("yyyy-MM-dd"),
                ReportTime = DateTime.Now.ToString("HH:mm:ss"),
            };
            try
            {
                Uri uri = new Uri(WebApi.StrApiBaseUrl + "/api/FleetApp/FleetReporting");
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", WebApi.strBasicAuth);
                var content = new StringContent(JsonConvert.SerializeObject(model), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    App.isReported = true;
                    DependencyService.Get<iMessage>().ShortTime("Reporting submitted");
                    // The HomePage is pushed on top rather than popped back to, so each successful
                    // report adds pages to the navigation stack.
                    await Navigation.PushAsync(new HomePage());
                }
                else
                {
                    DependencyService.Get<iMessage>().LongTime("Reporting failed, please try again");
                }
            }
            catch (Exception)
            {
                // Every exception in the request lands here, from an unreachable server to a
                // malformed base URL.
                DependencyService.Get<iMessage>().LongTime("Connection error, please try later");
            }
            // Reached after either outcome, so the popup pushed before the request is closed, and
            // after any HomePage push.
            await PopupNavigation.Instance.PopAsync(true);
            client.Dispose();
        }
    }
}
