using System.Diagnostics.CodeAnalysis;
using Architect.MobileApp.Data;
using Architect.MobileApp.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HomePage : ContentPage

{
    [ExcludeFromCodeCoverage]
    public HomePage(Patron patron)
    {
        // Builds the compiled XAML layout; named page elements stay null until this runs, so keep
        // it first.
        InitializeComponent();
    }
}
