/*
 * Code-behind for a compiled XAML content view that keeps its binding context as a Block.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;


using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubBlockElement : ContentView
    {
        Block block;
        public SubBlockElement()
        {
            InitializeComponent();

            // Runs once, right after InitializeComponent; a null or non-Block context at this
            // point leaves block null.
            block = this.BindingContext as Block;
        }
    }
}
