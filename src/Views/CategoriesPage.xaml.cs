/*
 * Shows the categories of a parent block received through Shell navigation query parameters, and
 * opens a block search when a category is tapped. The query setters unescape and deserialize their
 * values into the view model, which is also the binding context. Each appearance runs the view
 * model's init command. On UWP a toolbar item bound to subscription properties is added.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.Models;
using Newtonsoft.Json;
using Architect.MobileApp.Services;
using Architect.MobileApp.ViewModels;

namespace Architect.MobileApp.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[QueryProperty(nameof(Block), "block")]
	[QueryProperty(nameof(PageTitle), "pagetitle")]
	public partial class CategoriesPage : ContentPage
	{
		CategoriesViewModel _viewModel = new CategoriesViewModel();

		public string Block
		{
			set
			{
				// The value arrives as URI-escaped JSON and is unescaped before deserializing.
				var blockJson = Uri.UnescapeDataString(value);
				_viewModel.ParentBlock = JsonConvert.DeserializeObject<Block>(blockJson);
			}
		}
		public string PageTitle
		{
			set
			{
				_viewModel.Title = Uri.UnescapeDataString(value);
			}
		}

		public CategoriesPage()
		{
			InitializeComponent();
			ToolbarItems.Clear();
			// XAML toolbar items are cleared, so only UWP gets this bound subscription item.
			if (Device.RuntimePlatform == "UWP") {
				var item = new ToolbarItem {
					Priority = 0,
					Order = ToolbarItemOrder.Primary
				};
				item.SetBinding(MenuItem.CommandProperty, "SubscriptionCommand");
				item.SetBinding(MenuItem.TextProperty, "SubscriptionText");
				item.SetBinding(MenuItem.IconImageSourceProperty, "SubscriptionIconFontSource");
				ToolbarItems.Add(item);
			}
			BindingContext = _viewModel;
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			if (!(args.SelectedItem is Category category)) {
				return;
			}
			// ParentBlock must already be set by the block query parameter.
			string escapedSearch = Uri.EscapeDataString(JsonConvert.SerializeObject(new SearchObject() { Category = category.Code, Block = _viewModel.ParentBlock.Code }));
			// For block "Walls" and category "Brick" the title becomes "WALLS - BRICK".
			string escapedTitle = Uri.EscapeDataString((_viewModel.ParentBlock.Name + " - " + category.Name).ToUpperInvariant());
			await Shell.Current.GoToAsync($"block?search={escapedSearch}&pagetitle={escapedTitle}");
			// Clearing the selection lets the same category be tapped again after returning.
			ItemsListView.SelectedItem = null;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, including returning from the block page.
			_viewModel.InitCommand.Execute(null);
		}
	}
}
