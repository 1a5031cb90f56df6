/*
 * A popup page from the Rg.Plugins.Popup library, whose layout is defined in XAML and compiled at
 * build time.
 */
using Rg.Plugins.Popup.Pages;
namespace TalvaTia.View
{
    using System.Diagnostics.CodeAnalysis;

    using Xamarin.Forms;
    using System.Net.NetworkInformation;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupView : PopupPage
    {
        public PopupView()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }

    }
}
