/*
 * Shows a logged-in vehicle's details and lets the driver start an opening report, start a closing
 * report, or load recent report status, with Application.Current.Properties as the store shared
 * with login and other pages. The constructor first reads the vehicle details saved at login. When
 * App.isReported is set, it refreshes them from the server through GetDetails. It then uses the
 * stored "Reporting" value to show either the open tab or the close tab. GetDetails and
 * LoadStatus_Tapped each post a JSON vehicle entry to the web API with Basic authentication, and
 * turn the response into stored properties or on-screen status rows.
 */
using Rg.Plugins.Popup.Services;
using TalvaTia.Model;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvaTia.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : TabbedPage
    {
        /// <summary>
        /// Runs in a fixed order: fill the detail labels from Properties, optionally refresh from
        /// the server, then pick the tab mode. The refresh must finish before the mode block reads
        /// "Reporting", "RouteNum" and "CreatedDate".
        /// </summary>
        public HomePage()
        {
            // Must come first, because every txt, ent, picker and tab control used below is
            // created by it.
            InitializeComponent();
            
            // PopAsync is not awaited, so when the user is not logged in the constructor still
            // goes on to the isReported and "Reporting" blocks below.
            if(!App.isLogin)
                this.Navigation.PopAsync();
            else
            {
                // Each key read here must already be in Properties; a missing key makes the
                // indexer throw KeyNotFoundException and the page cannot be built. These labels
                // are filled before GetDetails runs, so a refresh does not change what they show
                // during this construction.
                txtVehicle.Text = Application.Current.Properties["Vehicle"].ToString();
                txtRegion.Text = Application.Current.Properties["Region"].ToString();
                txtBranch.Text = Application.Current.Properties["Branch"].ToString();
                txtMake.Text = Application.Current.Properties["Make"].ToString();
                // txtModel shows the stored "Mfyear" value.
                txtModel.Text = Application.Current.Properties["Mfyear"].ToString();
                txtChasis.Text = Application.Current.Properties["ChesisNo"].ToString();
                
            }
            if (App.isReported)
            {
                // Task.Run moves GetDetails onto a thread-pool thread, and Wait blocks the
                // constructor until it finishes, so the properties it writes are in place before
                // the checks below. GetDetails catches its own network and parsing errors. An
                // exception it lets out arrives here wrapped in an AggregateException.
                Task.Run(async delegate
                {
                    await GetDetails();

                }).Wait();
            }

            // When "Reporting" was never stored, neither branch runs and neither tab's visibility
            // is changed here.
            if (Application.Current.Properties.ContainsKey("Reporting"))
            {
                // ReportingStatus.Open (an open vehicle) selects close mode: route and service are
                // shown read-only from the stored values, and only CloseTab can be tapped. Any
                // other value selects open mode, where the driver enters a route and picks a service.
                if (Application.Current.Properties["Reporting"].ToString() == ReportingStatus.Open.ToString())
                {

                    // CreatedDate is joined to the label exactly as stored, with no date
                    // formatting; the status text is fixed.
                    txtCloseRepoDatetime.Text = "Last Submission Date: " + Application.Current.Properties["CreatedDate"];
                    txtCloseRepoStatus.Text = "Submission Status: OK";
                    // Hides the editable route entry and service picker and shows read-only labels
                    // in their place.
                    entRoute.IsVisible = false;
                    picker.IsVisible = false;
                    txtRoute.IsVisible = true;
                    // Close mode needs "RouteNum" and "ServiceType" to be stored, or the indexer
                    // throws.
                    txtRoute.Text =  Application.Current.Properties["RouteNum"].ToString();
                    txtServiceCl.IsVisible = true;
                    txtServiceCl.Text =  Application.Current.Properties["ServiceType"].ToString();
                    CloseTab.IsVisible = true;
                    OpenTab.IsVisible = false;
                }
                else
                {
                    // Open mode needs "CreatedDate" to be stored, or the indexer throws.
                    txtOpnRepoDatetime.Text = "Last Submission Date: "+Application.Current.Properties["CreatedDate"];
                    txtOpnRepoStatus.Text = "Submission Status: OK";
                    OpenTab.IsVisible = true;
                    CloseTab.IsVisible = false;
                }
            }
            // The picker stays disabled until a route is entered, so a service cannot be picked
            // first.
            if (entRoute.Text == null || entRoute.Text == "")
            {
                picker.IsEnabled = false;
            }
            // Completed fires when the user finishes the entry, for example by pressing return.
            // The handler does not look at the text, so an empty route also enables the picker;
            // TapReportGesture_Tapped checks the route again.
            entRoute.Completed += delegate
            {
                picker.IsEnabled = true;
            };

            
        }
        /// <summary>
        /// Asks for confirmation first; choosing "No" leaves the stored state and navigation
        /// unchanged.
        /// </summary>
        private async void Logout_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Logout", "Do you really want to exit?", "Yes", "No"))
            {
                // Clearing Properties removes the stored vehicle number and details too. The
                // next HomePage depends on a fresh login to fill them again before its indexers
                // read them.
                Application.Current.Properties.Clear();
                // With the flags reset, a later HomePage constructor pops itself and skips
                // GetDetails until a new login sets them again.
                App.isLogin = false;
                App.isReported = false;
                App.usrPassword = null;
                // Returns to the first page of the navigation stack.
                await Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Checks the route, then the service, before moving on. Each failure turns its label red,
        /// focuses the field and returns without navigating.
        /// </summary>
        private async void TapReportGesture_Tapped(object sender, EventArgs e)
        {
            // The route is written before the empty check, so an empty or null route still
            // replaces the stored "RouteNum".
            Application.Current.Properties["RouteNum"] = entRoute.Text;

            if (entRoute.Text == null || entRoute.Text == "")
            {
                txtRouteNo.TextColor = Color.Red;
                entRoute.Focus();
                return ;
            }
            try
            {
                // With no selection, SelectedIndex is -1 and the indexer throws before the value
                // is stored. The catch turns that into the "pick a service" prompt.
                Application.Current.Properties["TypeServiceOpnTap"] = picker.Items[picker.SelectedIndex];
            }
            catch (Exception)
            {
                txtService.TextColor = Color.Red;
                picker.Focus();
                return;
            }

            
            // Reached only with a non-empty route and a selected service stored under
            // "TypeServiceOpnTap".
            await Navigation.PushAsync(new OpenReportingPage());
        }
        /// <summary>
        /// Checks the stored vehicle again against ValidateUser and, on success, rewrites the
        /// stored vehicle details and reporting state. Errors are shown as a message through
        /// iMessage.LongTime rather than thrown, apart from the key read noted below.
        /// </summary>
        public async Task GetDetails()
        {
                HttpClient client = new HttpClient();
                // Builds the request from "usrVehicle" and App.usrPassword. If the key is
                // missing, the indexer throws here, outside the try, so the exception reaches the
                // caller.
                LoginPage.UserEntry userEntry = new LoginPage.UserEntry() 
                {
                    Vehicle = Application.Current.Properties["usrVehicle"].ToString(), 
                    Password = App.usrPassword
                };
            try
            {
                // Caps the buffered response at 256,000 bytes. A larger body makes the read throw,
                // which ends in the catch with the connection message.
                client.MaxResponseContentBufferSize = 256000;
                // The endpoint is Model.WebApi.StrApiBaseUrl followed by
                // /api/FLeetApp/ValidateUser.
                Uri uri = new Uri(String.Format(Model.WebApi.StrApiBaseUrl+ "/api/FLeetApp/ValidateUser", string.Empty));
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Model.WebApi.strBasicAuth);
                // The body is the UserEntry serialised as UTF-8 JSON.
                StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(userEntry), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, content);
                // Any non-2xx status is reported as invalid credentials, and neither Properties
                // nor isLogin is changed.
                if (response.IsSuccessStatusCode)
                {
                    // Only the first element is used. An empty list makes users[0] throw after
                    // isLogin is already true, and the catch then shows the connection message.
                    App.isLogin = true;

                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    var users = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<UserCred>>(jsonResponse);
                    // Each field goes through ToString, so a reference-type field that comes back
                    // null throws NullReferenceException. Keys written before it keep their new
                    // values and the rest keep their old ones.
                    Application.Current.Properties["Vehicle"] = users[0].Vehicle.ToString();
                    Application.Current.Properties["RegionId"] = users[0].RegionId.ToString();
                    Application.Current.Properties["BranchId"] = users[0].BranchId.ToString();
                    Application.Current.Properties["Region"] = users[0].RegionName.ToString();
                    Application.Current.Properties["Branch"] = users[0].BranchName.ToString();
                    Application.Current.Properties["Make"] = users[0].Make.ToString();
                    Application.Current.Properties["Mfyear"] = users[0].MfYear.ToString();
                    Application.Current.Properties["ChesisNo"] = users[0].ChesisNo.ToString();
                    // "Reporting" holds the ReportingType text. The constructor compares it with
                    // ReportingStatus.Open to choose between close mode and open mode.
                    Application.Current.Properties["Reporting"] = users[0].ReportingType.ToString();
                    Application.Current.Properties["RouteNum"] = users[0].RouteNum.ToString();
                    Application.Current.Properties["ServiceType"] = users[0].ServiceType.ToString();
                    // Stored in its ToString form, which the constructor shows unchanged after
                    // "Last Submission Date: ".
                    Application.Current.Properties["CreatedDate"] = users[0].CreatedDateTime.ToString();
                }
                else
                {
                    string errorMsg = "Invalid Vehicle or Password";
                    DependencyService.Get<iMessage>().LongTime(errorMsg);
                }
            }
            catch (Exception)
            {
                // Any exception in the try ends here with the same message, including a timeout,
                // an oversized response, bad JSON or an empty list.
                string errorMsg = "Connection error, please try later";
                DependencyService.Get<iMessage>().LongTime(errorMsg);
            }
            // Reached on both the success path and the error path, because the catch does not
            // rethrow.
            client.Dispose();
        }

        /// <summary>
        /// Opens the closing report page; no checks are made before navigating.
        /// </summary>
        private async void TapReportCloseGesture_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new CloseReportingPage());
        }

        /// <summary>
        /// Fetches report summaries for the stored vehicle and fills up to five fixed rows, frm1 to
        /// frm5, one per list entry in order. A popup stays up for the whole request and is popped
        /// at the end on both the success path and the error path.
        /// </summary>
        private async void LoadStatus_Tapped(object sender, EventArgs e)
        {
            HttpClient client = new HttpClient();
            await PopupNavigation.Instance.PushAsync(new PopupView(),true);
            // Only Vehicle is sent and Password is left unset. The "usrVehicle" read comes before
            // the try, so a missing key is not caught by this handler.
            LoginPage.UserEntry userEntry = new LoginPage.UserEntry() { Vehicle = Application.Current.Properties["usrVehicle"].ToString() };
            try
            {
                // 256000 * 100 = 25,600,000 bytes, a hundred times the GetDetails cap, since this
                // response carries a list of summaries.
                client.MaxResponseContentBufferSize = 256000 * 100;
                Uri uri = new Uri(String.Format(Model.WebApi.StrApiBaseUrl + "/api/FleetApp/FleetReportStatus", string.Empty));
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Model.WebApi.strBasicAuth);
                StringContent content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(userEntry), System.Text.Encoding.UTF8, "application/json");
                HttpResponseMessage response = await client.PostAsync(uri, content);
                // On a non-2xx status the rows keep their earlier content and the connection
                // message is shown.
                if (response.IsSuccessStatusCode)
                {
                    string jsonResponse = await response.Content.ReadAsStringAsync();
                    // JSON "null" deserialises to a null list, so reportList.Count throws and the
                    // outer catch shows the exception message. An empty list runs no iterations
                    // and changes nothing on screen.
                    var reportList = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<FleetAppReportSummary>>(jsonResponse);
                    // Index i fills row i+1, and entries past index 4 match no branch and are not
                    // shown. Rows with no matching entry keep their earlier visibility and text,
                    // for example after a reload that returns fewer entries.
                    for (int i=0; i<=reportList.Count-1;i++)
                    {
                        if (i == 0)
                        {
                            // The status section becomes visible only when the list has at least
                            // one entry.
                            StatusTabRecoLoad.IsVisible = true;
                            frm1.IsVisible = true;
                            // Cleared first because the fallback below appends to the existing
                            // text.
                            frm1Opdt.Text = "";
                            try
                            {
                                // The date is normalised to yyyy-MM-dd. The server's month/day/year
                                // text is parsed with the invariant culture, whatever the device's;
                                // when that fails, the fallback splits it as month/day/year text.
                                frm1Opdt.Text = DateTime.Parse(reportList[i].OpenDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                                // Used when the invariant parse rejects the text. The parts are
                                // taken as month/day/year, " 12:00:00 AM" is removed from the year
                                // part, and the parts are joined as year-month-day without zero
                                // padding. For "25/3/2021 12:00:00 AM" the parse fails (there is
                                // no month 25), and the split gives "2021-25-3". A null date, or
                                // text with fewer than three parts, throws to the outer catch.
                                String[] strlist = reportList[i].OpenDate.Split('/');
                                frm1Opdt.Text = frm1Opdt.Text + strlist[2].ToString().Replace(" 12:00:00 AM","");
                                frm1Opdt.Text = frm1Opdt.Text +"-"+ strlist[0].ToString();
                                frm1Opdt.Text = frm1Opdt.Text + "-" + strlist[1].ToString();
                            }

                            // The match is exact and case-sensitive; any other value, null
                            // included, shows cancel.png.
                            if (reportList[i].OpenStatus == "Open Done")
                            {
                                OpstatusImg1.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                OpstatusImg1.Source = ImageSource.FromFile("cancel.png");
                            }
                            // Both branches write the opening KM, so the row shows "<OpnKM> KM"
                            // whatever OpenCreated holds.
                            if (reportList[i].OpenCreated == "" || reportList[i].OpenCreated == null)
                            {
                                frm1Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            else
                            {
                                frm1Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            // Same rule as the open status, matched against "Close Done".
                            if (reportList[i].CloseStatus == "Close Done")
                            {
                                ClstatusImg1.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                ClstatusImg1.Source = ImageSource.FromFile("cancel.png");
                            }
                            // The closing KM is shown only when ClsCreated has text. Otherwise the
                            // label is blanked so that a value from an earlier load does not
                            // remain.
                            if (reportList[i].ClsCreated == "" || reportList[i].ClsCreated == null)
                            {
                                frm1Clcre.Text = "";
                            }
                            else
                            {
                                frm1Clcre.Text = reportList[i].ClsKM.ToString() + " KM";
                            }
                        }
                        // Row 2 repeats the index-0 steps on frm2 and the *Img2 controls, but does
                        // not touch StatusTabRecoLoad, which index 0 has already shown.
                        if (i == 1)
                        {
                            frm2.IsVisible = true;
                            frm2Opdt.Text = "";
                            try
                            {
                                frm2Opdt.Text = DateTime.Parse(reportList[i].OpenDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                                String[] strlist = reportList[i].OpenDate.Split('/');
                                frm2Opdt.Text = frm2Opdt.Text + strlist[2].ToString().Replace(" 12:00:00 AM", "");
                                frm2Opdt.Text = frm2Opdt.Text + "-" + strlist[0].ToString();
                                frm2Opdt.Text = frm2Opdt.Text + "-" + strlist[1].ToString();
                            }
                            if (reportList[i].OpenStatus == "Open Done")
                            {
                                OpstatusImg2.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                OpstatusImg2.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].OpenCreated == "" || reportList[i].OpenCreated == null)
                            {
                                frm2Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            else
                            {
                                frm2Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            if (reportList[i].CloseStatus == "Close Done")
                            {
                                ClstatusImg2.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                ClstatusImg2.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].ClsCreated == "" || reportList[i].ClsCreated == null)
                            {
                                frm2Clcre.Text = "";
                            }
                            else
                            {
                                frm2Clcre.Text = reportList[i].ClsKM.ToString() + " KM";
                            }
                        }
                        // Row 3, the same steps on frm3 and the *Img3 controls.
                        if (i == 2)
                        {
                            frm3.IsVisible = true;
                            frm3Opdt.Text = "";
                            try
                            {
                                frm3Opdt.Text = DateTime.Parse(reportList[i].OpenDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                                String[] strlist = reportList[i].OpenDate.Split('/');
                                frm3Opdt.Text = frm3Opdt.Text + strlist[2].ToString().Replace(" 12:00:00 AM", "");
                                frm3Opdt.Text = frm3Opdt.Text + "-" + strlist[0].ToString();
                                frm3Opdt.Text = frm3Opdt.Text + "-" + strlist[1].ToString();
                            }

                            if (reportList[i].OpenStatus == "Open Done")
                            {
                                OpstatusImg3.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                OpstatusImg3.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].OpenCreated == "" || reportList[i].OpenCreated == null)
                            {
                                frm3Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            else
                            {
                                frm3Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            if (reportList[i].CloseStatus == "Close Done")
                            {
                                ClstatusImg3.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                ClstatusImg3.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].ClsCreated == "" || reportList[i].ClsCreated == null)
                            {
                                frm3Clcre.Text = "";
                            }
                            else
                            {
                                frm3Clcre.Text = reportList[i].ClsKM.ToString() + " KM";
                            }
                        }
                        // Row 4, the same steps on frm4 and the *Img4 controls.
                        if (i == 3)
                        {
                            frm4.IsVisible = true;
                            frm4Opdt.Text = "";
                            try
                            {
                                frm4Opdt.Text = DateTime.Parse(reportList[i].OpenDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                                String[] strlist = reportList[i].OpenDate.Split('/');
                                frm4Opdt.Text = frm4Opdt.Text + strlist[2].ToString().Replace(" 12:00:00 AM", "");
                                frm4Opdt.Text = frm4Opdt.Text + "-" + strlist[0].ToString();
                                frm4Opdt.Text = frm4Opdt.Text + "-" + strlist[1].ToString();
                            }

                            if (reportList[i].OpenStatus == "Open Done")
                            {
                                OpstatusImg4.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                OpstatusImg4.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].OpenCreated == "" || reportList[i].OpenCreated == null)
                            {
                                frm4Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            else
                            {
                                frm4Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            if (reportList[i].CloseStatus == "Close Done")
                            {
                                ClstatusImg4.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                ClstatusImg4.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].ClsCreated == "" || reportList[i].ClsCreated == null)
                            {
                                frm4Clcre.Text = "";
                            }
                            else
                            {
                                frm4Clcre.Text = reportList[i].ClsKM.ToString() + " KM";
                            }
                        }
                        // Row 5 is the last row filled; entries after it are ignored.
                        if (i == 4)
                        {
                            frm5.IsVisible = true;
                            frm5Opdt.Text = "";
                            try
                            {
                                frm5Opdt.Text = DateTime.Parse(reportList[i].OpenDate, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                                String[] strlist = reportList[i].OpenDate.Split('/');
                                frm5Opdt.Text = frm5Opdt.Text + strlist[2].ToString().Replace(" 12:00:00 AM", "");
                                frm5Opdt.Text = frm5Opdt.Text + "-" + strlist[0].ToString();
                                frm5Opdt.Text = frm5Opdt.Text + "-" + strlist[1].ToString();
                            }
                            if (reportList[i].OpenStatus == "Open Done")
                            {
                                OpstatusImg5.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                OpstatusImg5.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].OpenCreated == "" || reportList[i].OpenCreated == null)
                            {
                                frm5Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            else
                            {
                                frm5Opcre.Text = reportList[i].OpnKM.ToString() + " KM";
                            }
                            if (reportList[i].CloseStatus == "Close Done")
                            {
                                ClstatusImg5.Source = ImageSource.FromFile("checked.png");
                            }
                            else
                            {
                                ClstatusImg5.Source = ImageSource.FromFile("cancel.png");
                            }
                            if (reportList[i].ClsCreated == "" || reportList[i].ClsCreated == null)
                            {
                                frm5Clcre.Text = "";
                            }
                            else
                            {
                                frm5Clcre.Text = reportList[i].ClsKM.ToString() + " KM";
                            }
                        }
                    }
                }
                else
                {
                    // A non-success status shows the generic connection text here, where
                    // GetDetails reports bad credentials instead.
                    string errorMsg = "Connection error, please try later";
                    DependencyService.Get<iMessage>().LongTime(errorMsg);
                }
            }
            catch (Exception ex)
            {
                // Shows the raw exception message, so parsing, null and network errors each show
                // their own text.
                string errorMsg = ex.Message;
                DependencyService.Get<iMessage>().LongTime(errorMsg);
            }
            // Runs after both success and the catch, since the catch does not rethrow. Rows filled
            // before an exception stay on screen.
            await PopupNavigation.Instance.PopAsync(true);
            client.Dispose();
        }
    }
}
