/*
 * Binds the page to one home view model and, on desktop UWP only, adds a font-icon toolbar button
 * bound to the view model's refresh command. Each time the page appears it runs the view model's
 * init command, and each size change reports the orientation to the view model. Tapping a
 * subscription either navigates through Shell or, after confirmation, removes it. A static app
 * flag is cleared when read and switches the view model to the subscription tab, both before
 * construction and on each appearance.
 */
using System;
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
		/// <summary>
		/// The view model exists before the constructor runs, so SetSubscriptionTabSelection can
		/// set it before InitializeComponent.
		/// </summary>
		private readonly HomeViewModel _viewModel = new HomeViewModel();

		public HomePage()
		{
			SetSubscriptionTabSelection();

			InitializeComponent();

			// Clearing runs on every platform and removes any toolbar items declared in XAML.
			ToolbarItems.Clear();
			// Only the UWP desktop idiom gets the button, and phone and tablet idioms are
			// excluded.
			if (Device.RuntimePlatform == Device.UWP && Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
			{
				FontImageSource fontSource = new FontImageSource();
				fontSource.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");

				var refreshIcon = Application.Current.Resources["RefreshIcon"] as OnPlatform<string>;
				var toolbarIconColor = Application.Current.Resources["ToolbarIconColor"] as OnPlatform<Color>;
				var mainIconSize = Application.Current.Resources["MainIconSize"] as OnPlatform<double>;

				// Glyph, color and size are read by fixed position in each OnPlatform resource's
				// Platforms list. A missing resource key gives null and throws here.
				fontSource.Glyph = refreshIcon.Platforms[2].Value.ToString();

				ColorTypeConverter converter = new ColorTypeConverter();
				fontSource.Color = (Color)converter.ConvertFromInvariantString(toolbarIconColor.Platforms[1].Value.ToString());

				fontSource.Size = double.Parse(mainIconSize.Platforms[1].Value.ToString());

				var toolbarItem = new ToolbarItem()
				{
					Priority = 0
				};

				toolbarItem.Text = "Обновить";
				toolbarItem.IconImageSource = fontSource;
				toolbarItem.Order = ToolbarItemOrder.Primary;

				// This binding resolves against BindingContext, which is assigned at the end of
				// the constructor.
				toolbarItem.SetBinding(MenuItem.CommandProperty, "DirectRefrehCommand");

				ToolbarItems.Add(toolbarItem);
			}

			BindingContext = _viewModel;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			SetSubscriptionTabSelection();

			_viewModel.InitCommand.Execute(null);
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// True means portrait, and a square size also counts as portrait.
			_viewModel.ChangeOrientationCommand.Execute(height >= width);
        }

        private async void SelectTap(object sender, EventArgs e)
        {
            // If the tap parameter is not a Subscription, param is null and the next lines throw.
            var param = (e as TappedEventArgs).Parameter as Subscription;

            var search = new SearchObject()
            {
                Block = param.BlockCode,
                Category = param.CategoryCode
            };

            var jsonSearch = Uri.EscapeDataString(JsonConvert.SerializeObject(search));
            // A null Name gives an empty title.
            var blockName = Uri.EscapeDataString(param.Name?.ToUpperInvariant() ?? "");

            // A subscription always opens on the whole period.
            await Shell.Current.GoToAsync($"block?search={jsonSearch}&pagetitle={blockName}&searchperiod={(int)PeriodType.All}");
		}

		private void SetSubscriptionTabSelection()
        {
			if (App.OpenSubscriptionTab)
            {
                // Resetting the flag means a request forces the subscription tab only once.
                App.OpenSubscriptionTab = false;
                _viewModel.IsSubscriptionActive = true;
            }
        }

        private async void UnsubcsibeTap(object sender, EventArgs e)
        {
            // The removal command runs only when the user answers yes.
            if (await DisplayAlert("Отписка", "Вы действительно хотите отписаться от данного раздела?", "Да", "Нет"))
            {
                Subscription param = (e as TappedEventArgs).Parameter as Subscription;
                _viewModel.RemoveSubscriptionCommand.Execute(param);
			}
        }
    }
}
