/*
 * Shows a page bound to one BlocksViewModel. On UWP desktop it adds a refresh toolbar button, and
 * each time the page appears it runs the view model's InitCommand.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlocksPage : ContentPage
    {
        BlocksViewModel _viewModel = new BlocksViewModel();

        public BlocksPage()
        {
            InitializeComponent();

            // Clearing first means the only toolbar item left is the one added below, and only on
            // UWP when the idiom is neither phone nor tablet.
            ToolbarItems.Clear();

            if (Device.RuntimePlatform == "UWP")
                if (Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
                {
                    // Icon values are read by fixed position from the OnPlatform resources and
                    // parsed from strings, so a missing resource or one with too few entries
                    // throws here.
                    var refreshIcon = new FontImageSource
                    {
                        Glyph = (Application.Current.Resources["RefreshIcon"] as OnPlatform<string>).Platforms[2].Value.ToString(),
                        Color = (Color)new ColorTypeConverter()
                            .ConvertFromInvariantString((Application.Current.Resources["ToolbarIconColor"] as OnPlatform<Color>).Platforms[1].Value.ToString()),
                        Size = double.Parse((Application.Current.Resources["MainIconSize"] as OnPlatform<double>).Platforms[1].Value.ToString()),
                    };
                    refreshIcon.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
                    var refreshToolbarItem = new ToolbarItem
                    {
                        Text = "Обновить",
                        IconImageSource = refreshIcon,
                        Order = ToolbarItemOrder.Primary,
                        Priority = 0
                    };
                    // The path resolves against BindingContext, which is only assigned further
                    // down, so the command attaches once the view model is set.
                    refreshToolbarItem.SetBinding(MenuItem.CommandProperty, "DirectRefrehCommand");
                    ToolbarItems.Add(refreshToolbarItem);
                }

            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, not just the first, and passes no parameter.
            _viewModel.InitCommand.Execute(null);
        }
    }
}
