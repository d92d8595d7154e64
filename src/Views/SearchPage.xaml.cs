/*
 * Search screen whose view model receives a saved search through the "search" query parameter,
 * passed as URL-escaped JSON that is unescaped and deserialized into SelectedSearchObject.
 * InitCommand runs on every appearance, and on UWP two toolbar buttons are bound to view model
 * commands.
 */
using System;
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [QueryProperty("Search", "search")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Default view model for the parameterless constructor; the other constructor replaces it.
        /// </summary>
        private SearchViewModel _viewModel = new SearchViewModel();

        public string Search {
            set {
                // The query value arrives percent-encoded, so it must be unescaped before it can
                // be parsed as JSON.
                string unescapeSearch = Uri.UnescapeDataString(value);
                _viewModel.SelectedSearchObject = JsonConvert.DeserializeObject<SearchObject>(unescapeSearch);
            }
        }

        public SearchPage() {
            InitializeComponent();
            AuthoritiesCollection.ItemTemplate = CreateNameItemTemplate();
            DocumentTypesCollection.ItemTemplate = CreateNameItemTemplate();

            AddToolbarItems();

            BindingContext = _viewModel;
        }
        public SearchPage(SearchViewModel viewModel) {
            InitializeComponent();
            AuthoritiesCollection.ItemTemplate = CreateNameItemTemplate();
            DocumentTypesCollection.ItemTemplate = CreateNameItemTemplate();

            AddToolbarItems();

            // The same instance is kept in _viewModel, so the Search setter and OnAppearing act on
            // the injected view model.
            BindingContext = _viewModel = viewModel;
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Runs on each appearance, not just the first, so returning to the page reinitializes
            // it.
            _viewModel.InitCommand.Execute(null);
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
        }

        private void AddToolbarItems() {
            // Toolbar items are added only on UWP; on other platforms the toolbar stays empty.
            if (Device.RuntimePlatform == "UWP") {
                var searchObjectsListToolbarItem = new ToolbarItem {
                    Text = "Сохраненные поиски",
                    IconImageSource = SearchObjectsListBtn.Source,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                };
                // Binds by path, so the command resolves from the page's BindingContext once it is
                // assigned at the end of the constructor.
                searchObjectsListToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(SearchViewModel.ShowSearchListCommand));
                ToolbarItems.Add(searchObjectsListToolbarItem);

                var saveSearchToolbarItem = new ToolbarItem {
                    Text = "Сохранить поиск",
                    IconImageSource = SaveSearchBtn.Source,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                };
                saveSearchToolbarItem.SetBinding(MenuItem.CommandProperty, nameof(SearchViewModel.ShowAddSearchObjectControlCommand));
                ToolbarItems.Add(saveSearchToolbarItem);
            }
        }
    }
}
