// Stand-in for the Rg.Plugins.Popup package, which no registry here serves: a popup page is a
// plain ContentPage that PopupNavigation keeps above the app's pages.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}
