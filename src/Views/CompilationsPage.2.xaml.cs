using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompilationsPage : ContentPage
    {
        public CompilationsPage()
        {
            InitializeComponent();
        }
    }
}
