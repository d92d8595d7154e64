/*
 * Code-behind for the page that lists compilations. The constructor binds the page to one view
 * model and, on UWP only, adds toolbar items whose commands bind by name to that view model. Each
 * appearance reloads the list, and tapping an item opens the "favdocs" route for it.
 */
using Architect.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Architect.MobileApp.Models;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompilationsPage : ContentPage
    {
        /// <summary>
        /// One view model per page instance, used both as the binding context and directly by
        /// OnAppearing.
        /// </summary>
        CompilationsViewModel _viewModel = new CompilationsViewModel();

        public CompilationsPage()
        {
            InitializeComponent();

            BindingContext = _viewModel;

            if (Device.RuntimePlatform == Device.UWP)
            {
                var appendTBI = new ToolbarItem
                {
                    Text = "Добавить",
                    IconImageSource = AppendBtn.Source,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                };

                // Binding by path resolves against the item's inherited BindingContext, which is
                // the view model set above.
                appendTBI.SetBinding(ToolbarItem.CommandProperty, "ShowNewCompilationCommand");

                ToolbarItems.Add(appendTBI);
                // добавим кнопку обновить
                if (Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
                {
                    var refreshIcon = new FontImageSource();
                    refreshIcon.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
                    // Glyph, color and size are read from shared OnPlatform resources by fixed
                    // positional entry, so reordering those resource entries changes what appears
                    // here.
                    refreshIcon.Glyph = (Application.Current.Resources["RefreshIcon"] as OnPlatform<string>).Platforms[2].Value.ToString();
                    refreshIcon.Color = (Color)new ColorTypeConverter().ConvertFromInvariantString((Application.Current.Resources["ToolbarIconColor"] as OnPlatform<Color>).Platforms[1].Value.ToString());
                    refreshIcon.Size = double.Parse((Application.Current.Resources["MainIconSize"] as OnPlatform<double>).Platforms[1].Value.ToString());

                    var reloadTBI = new ToolbarItem
                    {
                        Text = "Обновить",
                        IconImageSource = refreshIcon,
                        Order = ToolbarItemOrder.Primary,
                        Priority = 1
                    };
                    reloadTBI.SetBinding(ToolbarItem.CommandProperty, "LoadCompilationsCommand");

                    ToolbarItems.Add(reloadTBI);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning to the page reloads the list.
            _viewModel.LoadCompilationsCommand.Execute(null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        async void SelectTap(object sender, System.EventArgs e)
        {
            var compilation = (e as TappedEventArgs).Parameter as Models.Compilation;
            // Escaping keeps spaces and other reserved characters in the name from breaking the
            // query string.
            string name = System.Uri.EscapeDataString("ПОДБОРКА " + compilation.Name);
            await Shell.Current.GoToAsync($"favdocs?pagetitle={name}&item={compilation.Id}");

        }
    }
}
