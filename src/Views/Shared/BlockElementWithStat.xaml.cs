/*
 * A reusable view that, when tapped, opens the "block" Shell route for the tapped block. It builds
 * the route's query from three values: the block's code serialized as a JSON search object, its
 * upper-cased name as the page title, and the bindable PeriodType as the search period. Each
 * string value is URL-escaped first.
 */
using Architect.MobileApp.Models;
using Newtonsoft.Json;
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

#nullable enable

namespace Architect.MobileApp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockElementWithStat : ContentView
    {
        public static BindableProperty PeriodTypeProperty =
            BindableProperty.Create("PeriodType", typeof(int), typeof(BlockElementWithStat), 0, BindingMode.TwoWay);

        public int PeriodType
        {
            get { return (int)GetValue(PeriodTypeProperty); }
            set { SetValue(PeriodTypeProperty, value); }
        }

        private ExtensionBlock? block;

        public BlockElementWithStat()
        {
            InitializeComponent();
            // The tap handler takes its block from the gesture parameter, not from this field.
            block = BindingContext as ExtensionBlock;
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var block = ((TappedEventArgs)e).Parameter as ExtensionBlock;

            // A null or non-ExtensionBlock parameter makes the tap do nothing.
            if (block == null)
            {
                return;
            }

            string pageTitle = EscapeDataString(block.Block.Name?.ToUpperInvariant());

            var search = new SearchObject()
            {
                Block = block.Block.Code
            };

            string jsonSearch = EscapeDataString(JsonConvert.SerializeObject(search));

            await Shell.Current.GoToAsync($"block?search={jsonSearch}&pagetitle={pageTitle}&searchperiod={PeriodType}");
        }

        static string EscapeDataString(string? data)
        {
            // Null becomes an empty string, so a block with no name gives "pagetitle=" with an
            // empty value.
            return Uri.EscapeDataString(data ?? "");
        }
    }
}
