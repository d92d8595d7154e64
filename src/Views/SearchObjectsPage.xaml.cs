/*
 * Lists search objects from the view model and reloads them each time the page appears. A tap
 * opens a search page and passes it the tapped object as an escaped JSON string.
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
    public partial class SearchObjectsPage : ContentPage
    {
        private SearchObjectsViewModel _viewModel = new SearchObjectsViewModel();

        public SearchObjectsPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so returning from the pushed search page reloads the list.
            _viewModel.LoadSearchObjectsCommand.Execute(null);
        }

        private async void SelectTap(object sender, EventArgs e)
        {
            // The tapped object arrives as the gesture's parameter.
            string search = Uri.EscapeDataString(JsonConvert.SerializeObject((e as TappedEventArgs).Parameter as SearchObject));
            await Navigation.PushAsync(new SearchPage { Search = search });
        }
    }
}
