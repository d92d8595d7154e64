/*
 * A Shell page that receives a parent block and a title as URL-escaped query values, passes them
 * to its view model, and routes taps on child blocks to other pages. The view model is the binding
 * context from construction, and its InitCommand runs each time the page appears. A tapped block
 * either goes to "categories" with the whole block serialized, or to "block" with a serialized
 * search object.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Models;
using Newtonsoft.Json;

namespace Architect.MobileApp.Views
{
    [QueryProperty(nameof(Block), "block")]
    [QueryProperty(nameof(PageTitle), "pagetitle")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubBlocksPage : ContentPage
    {
        private SubBlocksViewModel _viewModel = new SubBlocksViewModel();
        public string Block
        {
            set
            {
                // Query values are escaped when they are built, as in Blocks_SelectionChanged
                // below, so they must be unescaped before the JSON is parsed.
                string stringJSON = Uri.UnescapeDataString(value);
                _viewModel.ParentBlock = JsonConvert.DeserializeObject<Block>(stringJSON);

                if (Device.RuntimePlatform == "UWP")
                {
                    #region RSS Desktop
                    // Clearing first keeps repeated Block assignments from stacking duplicate
                    // toolbar items.
                    this.ToolbarItems.Clear();

                    ToolbarItem subscriptionItem = new ToolbarItem()
                    {
                        Priority = 0,
                        Order = ToolbarItemOrder.Primary
                    };

                    // These bindings resolve against BindingContext, the view model, so the names
                    // must match its properties.
                    subscriptionItem.SetBinding(MenuItem.CommandProperty, nameof(_viewModel.SubscriptionCommand));
                    subscriptionItem.SetBinding(MenuItem.TextProperty, nameof(_viewModel.SubscriptionText));
                    subscriptionItem.SetBinding(MenuItem.IconImageSourceProperty, "SubscriptionIconFontSource");
                    this.ToolbarItems.Add(subscriptionItem);
                    #endregion
                }
            }
        }

        public string PageTitle
        {
            set => _viewModel.Title = Uri.UnescapeDataString(value);
        }

        public SubBlocksPage()
        {
            InitializeComponent();
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including a return from a page navigated to below.
            _viewModel.InitCommand.Execute(null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        private async void Blocks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var collection = sender as CollectionView;
            Block selectedBlock = collection.SelectedItem as Block;

            // Setting SelectedItem to null at the end raises SelectionChanged again with no
            // selection, and this check ignores that call.
            if (selectedBlock == null)
            {
                return;
            }

            if (selectedBlock.IsHasCategories)
            {
                string stringJSON = Uri.EscapeDataString(JsonConvert.SerializeObject(selectedBlock));
                // The title is uppercased and escaped here; the target page's PageTitle setter
                // unescapes it.
                string title = Uri.EscapeDataString(selectedBlock.Name.ToUpperInvariant());

                await Shell.Current.GoToAsync($"categories?block={stringJSON}&pagetitle={title}");
            }
            else
            {
                // A block without categories goes straight to a search filtered by its code.
                SearchObject search = new SearchObject()
                {
                    Block = selectedBlock.Code
                };
                string searchStr = Uri.EscapeDataString(JsonConvert.SerializeObject(search));
                string title = Uri.EscapeDataString(selectedBlock.Name.ToUpperInvariant());

                await Shell.Current.GoToAsync($"block?search={searchStr}&pagetitle={title}");
            }

            // Clearing the selection lets the same block be tapped again later.
            collection.SelectedItem = null;
        }
    }
}
