/*
 * Shows a Shell page for a search result: the query parameters (title, escaped JSON search, search
 * type index) are written into a BlockViewModel that serves as the page's BindingContext. On
 * desktop UWP the constructor adds toolbar items bound to that view model's commands. Each
 * appearance runs InitCommand. Picking a document navigates to the "document" route with its
 * EoNumber.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [QueryProperty("PageTitle", "pagetitle")]
    [QueryProperty("Search", "search")]
    [QueryProperty("SearchTypeIndex", "searchperiod")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BlockPage : ContentPage
    {
        public string Search
        {
            set
            {
                // The value arrives URL-escaped, so it is unescaped before being parsed as JSON
                // into a SearchObject.
                var searchString = Uri.UnescapeDataString(value);

                _viewModel.SearchObject = JsonConvert.DeserializeObject<SearchObject>(searchString);
            }
        }

        public string PageTitle
        {
            set
            {
                _viewModel.Title = Uri.UnescapeDataString(value);
            }
        }

        public int SearchTypeIndex
        {
            set
            {
                _viewModel.SearchTypeIndex = value;
            }
        }

        /// <summary>
        /// Created at field initialization, so the query property setters and the constructor's
        /// bindings always have a view model to use.
        /// </summary>
        private BlockViewModel _viewModel = new BlockViewModel();

        public BlockPage()
        {
            InitializeComponent();

            ToolbarItems.Clear();

            // Only UWP running on an idiom other than phone or tablet gets the extra toolbar
            // items.
            if (Device.RuntimePlatform == Device.UWP && Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
            {
                var subscriptionNotification = new ToolbarItem
                {
                    Priority = 0,
                    Order = ToolbarItemOrder.Primary
                };

                // These bindings name view model properties by string and resolve once
                // BindingContext is assigned.
                subscriptionNotification.SetBinding(MenuItem.CommandProperty, nameof(_viewModel.SubscriptionCommand));
                subscriptionNotification.SetBinding(MenuItem.TextProperty, nameof(_viewModel.SubscriptionText));
                subscriptionNotification.SetBinding(MenuItem.IconImageSourceProperty, nameof(_viewModel.SubscriptionIconFontSource));

                ToolbarItems.Add(subscriptionNotification);

                // This repeats the outer idiom test, so the reload button is added whenever the
                // subscription item is.
                if (Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
                {
                    var iconFontSource = new FontImageSource();
                    iconFontSource.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
                    // This needs the RefreshIcon resource to be an OnPlatform<string> with at
                    // least three platform entries; otherwise the cast or the index throws.
                    string iconGlyph = Convert.ToString((Application.Current.Resources["RefreshIcon"] as OnPlatform<string>).Platforms[2].Value);
                    iconFontSource.Glyph = iconGlyph;

                    var colorTypeConverter = new ColorTypeConverter();
                    string iconColor = Convert.ToString((Application.Current.Resources["ToolbarIconColor"] as OnPlatform<Color>).Platforms[1].Value);
                    // The color is turned into a string and parsed back through
                    // ColorTypeConverter.
                    iconFontSource.Color = (Color)colorTypeConverter.ConvertFromInvariantString(iconColor);

                    string iconSize = Convert.ToString((Application.Current.Resources["MainIconSize"] as OnPlatform<double>).Platforms[1].Value);
                    iconFontSource.Size = Double.Parse(iconSize);

                    var reloadButton = new ToolbarItem
                    {
                        Priority = 1,
                        Text = "Обновить",
                        IconImageSource = iconFontSource,
                        Order = ToolbarItemOrder.Primary
                    };

                    reloadButton.SetBinding(MenuItem.CommandProperty, nameof(_viewModel.InitCommand));

                    ToolbarItems.Add(reloadButton);
                }
            }

            BindingContext = _viewModel;
        }

        private async void DocumentsCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection below raises this handler again with no selected item, and
            // this check ends that second call.
            Document document = DocumentsCollection.SelectedItem as Document;

            if (document == null)
            {
                return;
            }

            await Shell.Current.GoToAsync($"document?number={document.EoNumber}");

            // Resetting the selection lets the same document be opened again.
            DocumentsCollection.SelectedItem = null;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including the return from a document page, so the data
            // reloads each time.
            _viewModel.InitCommand.Execute(null);
        }
    }
}
