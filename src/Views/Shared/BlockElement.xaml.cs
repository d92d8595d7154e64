/*
 * Displays a Block and, when tapped, navigates through Shell, passing either the whole block as
 * JSON to the subblocks route or a search by its code to the block route, with the uppercased name
 * as page title.
 */
using Architect.MobileApp.Models;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockElement : ContentView
    {
        private Block block;

        public BlockElement()
        {
            InitializeComponent();

            block = BindingContext as Block;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var element = (e as TappedEventArgs).Parameter as Block;
            // The tap parameter must be a Block; any other parameter ignores the tap.
            if (element == null) return;

            if (element.IsAgenciesOfStateAuthorities)
            {
                // Escaping keeps JSON characters such as & and = from breaking the query string.
                var blockInfo = Uri.EscapeDataString(JsonConvert.SerializeObject(element));
                var pageTitle = Uri.EscapeDataString(element.Name.ToUpperInvariant());
                await Shell.Current.GoToAsync($"subblocks?block={blockInfo}&pagetitle={pageTitle}");
            }
            else
            {
                var searchObject = Uri.EscapeDataString(JsonConvert.SerializeObject(new SearchObject { Block = element.Code }));
                var pageTitle = Uri.EscapeDataString(element.Name.ToUpperInvariant());
                await Shell.Current.GoToAsync($"block?search={searchObject}&pagetitle={pageTitle}");
            }
        }
    }
}
