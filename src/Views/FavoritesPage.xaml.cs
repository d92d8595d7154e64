/*
 * Shows a favorites list bound to a FavoritesViewModel, which receives its title and compilation
 * id as Shell query parameters. The list reloads each time the page appears, and tapping an entry
 * navigates to the document route.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [QueryProperty(nameof(PageTitle), "pagetitle")]
    [QueryProperty(nameof(Item), "item")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : ContentPage
    {
        public string PageTitle
        {
            set
            {
                // Query values arrive URL-escaped, so they are decoded before being uppercased.
                _viewModel.Title = Uri.UnescapeDataString(value).ToUpperInvariant();
            }
        }

        public string Item
        {
            set
            {
                // int.Parse throws if the decoded value is not an integer.
                _viewModel.CompilationId = int.Parse(Uri.UnescapeDataString(value));
            }
        }

        FavoritesViewModel _viewModel = new FavoritesViewModel();

        public FavoritesPage()
        {
            InitializeComponent();
            BindingContext = _viewModel;
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            if (!(args.SelectedItem is Favorite item))
                return;

            await Shell.Current.GoToAsync($"document?number={item.DocumentNumber}");

            // Clearing the selection lets the same entry be tapped again; the resulting null
            // selection exits at the type check above.
            ItemsListView.SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance, not only the first.
            _viewModel.LoadFavoritesCommand.Execute(null);
        }
    }
}
