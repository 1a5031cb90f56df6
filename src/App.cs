/*
 * Opens the app on a LoginPage inside a NavigationPage; the static fields hold state shared across
 * pages.
 */
using TalvaTia.View;
using Xamarin.Forms;

namespace TalvaTia
{
    public class App : Application
    {
        public static bool isLogin;
        public static bool isReported;
        public static string usrPassword;

        public App()
        {
            MainPage = new NavigationPage(new LoginPage());
        }
    }
}
