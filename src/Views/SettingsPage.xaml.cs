/*
 * Shows a compiled-XAML settings page whose bindings resolve against a SettingsViewModel that each
 * page instance creates for itself.
 */
using Architect.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();

            // Field initializers run before the constructor body, so viewModel is already set
            // here.
            BindingContext = viewModel;
        }

        SettingsViewModel viewModel = new SettingsViewModel();
    }
}
