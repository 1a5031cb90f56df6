/*
 * Base for the xUnit UI tests. Each constructor resets the static state that the app and Platform
 * share, then builds a fresh App. The helpers find named elements on whatever Platform.Shown
 * reports and drive them through Platform.Use. Tests run one at a time because Toast.Last, App's
 * flags, WebApi.StrApiBaseUrl, the console and the popup stack are shared by the whole process.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using FleetApi;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Phone;
using TalvaTia;
using TalvaTia.Model;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalvaTia.Tests
{
    /// <summary>Starts the app as the phone stand-in does, as a new process would find it.</summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly App app;
        protected WebApplication server;

        protected AppTest()
        {
            // Empty input makes every alert read null, which Platform.Answer counts as declined,
            // unless a test feeds its own line.
            Console.SetIn(new StringReader(""));
            Toast.Last = null;
            App.isLogin = App.isReported = false;
            app = Platform.Start();
        }

        protected Page Shown => Platform.Shown(app);

        protected T Find<T>(string name) where T : Element => Shown.FindByName<T>(name);

        protected void Use(string name, string text = null) => Platform.Use(Find<Element>(name), text);

        protected void LogIn(string vehicle, string password)
        {
            Use("TxtVehicle", vehicle);
            Use("TxtPassword", password);
            Use("btnLogin");
        }

        /// <summary>Points the app at a loopback port where nothing listens.</summary>
        protected static void PointAtClosedPort()
        {
            // Port 0 lets the system pick a free port, and stopping the listener leaves that port
            // closed, so requests to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            WebApi.StrApiBaseUrl = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/RMSFleetAPI";
            listener.Stop();
        }

        protected void StartFleetApi()
        {
            server = FleetServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            server.StartAsync().Wait();
            WebApi.StrApiBaseUrl = server.Urls.First() + "/RMSFleetAPI";
        }

        protected static string Post(string path, object body)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            // Talks to the server directly, not through the app, and a non-success status throws.
            using var response = new HttpClient().PostAsync(WebApi.StrApiBaseUrl + "/api/FleetApp/" + path, content).Result;
            response.EnsureSuccessStatusCode();
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// server stays null unless a subclass called StartFleetApi.
        /// </summary>
        public void Dispose() => server?.StopAsync().Wait();
    }
}
