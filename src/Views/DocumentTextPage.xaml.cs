/*
 * Shows a document's text: the URL-encoded "number" navigation query value is decoded into the
 * view model, which serves as the page's binding context and runs its init command each time the
 * page appears.
 */
using System;

using Architect.MobileApp.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static System.String;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty("Number", "number")]
    public partial class DocumentTextPage : ContentPage
    {
        /// <summary>
        /// The query value arrives URL-encoded, so it is decoded before the view model sees it.
        /// </summary>
        public string Number { set => _viewModel.Number = Uri.UnescapeDataString(value) ?? ""; }

        DocumentTextViewModel _viewModel = new DocumentTextViewModel();
        public DocumentTextPage()
        {
            NavigationPage.SetBackButtonTitle(this, "");
            InitializeComponent();

            BindingContext = _viewModel;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including returns from other pages, not just the first.
            _viewModel.InitCommand.Execute(null);
        }
    }
}
