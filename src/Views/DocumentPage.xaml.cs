/*
 * Shows one document on a Xamarin.Forms page backed by a DocumentViewModel that the page creates
 * and sets as its binding context. Shell navigation passes the document number as the "number"
 * query parameter, which is unescaped into the view model, and each appearance runs the view
 * model's InitCommand. Tapping the name, date or number runs a copy command and, on iOS and
 * Android only, shows a three-second toast. On UWP the toolbar is rebuilt in code each time the
 * view model reports an IsDocumentTextExist change.
 */
using Xamarin.Forms;
using System;
using Architect.MobileApp.ViewModels;
using Xamarin.CommunityToolkit.Extensions;
using System.ComponentModel;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [QueryProperty(nameof(Number), "number")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentPage : ContentPage
    {
        /// <summary>
        /// Write-only, set by the QueryProperty attribute; query values arrive URL-encoded, so
        /// "%2F" in the parameter becomes "/" before reaching the view model.
        /// </summary>
        public string Number
        {
            set { _viewModel.Number = Uri.UnescapeDataString(value); }
        }

        /// <summary>
        /// Created with the page, so it already exists when the query setter runs.
        /// </summary>
        readonly DocumentViewModel _viewModel = new DocumentViewModel();

        public DocumentPage()
        {
            InitializeComponent();
            // The named collections and templates come from the XAML and are only assigned after
            // InitializeComponent.
            ImagesCollection.ItemTemplate = ImageItemTemplate;
            CompilationsCollection.ItemTemplate = NameItemTemplate;
            BindingContext = _viewModel;
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including returning from another page, so the document is
            // initialised again each time.
            _viewModel.InitCommand.Execute(null);
        }

        async void DocumentName_Tapped(object sender, EventArgs e)
        {
            _viewModel.CopyNameToClipboardCommand.Execute(null);

            // Other platforms copy silently with no feedback.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                await this.DisplayToastAsync("Название скопировано в буфер", 3000);
            }

        }

        async void DocumentDate_Tapped(object sender, EventArgs e)
        {
            _viewModel.CopyDateToClipboardCommand.Execute(null);

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                await this.DisplayToastAsync("Дата скопирована в буфер", 3000);
            }
        }

        async void DocumentNumber_Tapped(object sender, EventArgs e)
        {
            _viewModel.CopyNumberToClipboardCommand.Execute(null);

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                await this.DisplayToastAsync("Номер скопирован в буфер", 3000);
            }
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DocumentViewModel.IsDocumentTextExist))
            {
                // Only UWP builds toolbar items here; other platforms get none from this code.
                if(Device.RuntimePlatform == Device.UWP)
                {
                    AddToolbarItems();
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }


        void AddToolbarItems()
        {
            // Clearing first keeps repeated change notifications from adding duplicate items.
            ToolbarItems.Clear();
            var favoriteItem = new ToolbarItem
            {
                Priority = 0,
                Order = ToolbarItemOrder.Primary,
            };
            // The binding paths resolve against the view model, so the favourite command, text and
            // icon follow its state.
            favoriteItem.SetBinding(MenuItem.CommandProperty, "FavoriteCommand");
            favoriteItem.SetBinding(MenuItem.TextProperty, "FavoriteText");
            favoriteItem.SetBinding(MenuItem.IconImageSourceProperty, "FavoriteIconFontSource");
            ToolbarItems.Add(favoriteItem);

            var getPdfItem = new ToolbarItem
            {
                Priority = 1,
                Text = "Скачать PDF",
                IconImageSource = GetPdfBtn.Source,
                Order = ToolbarItemOrder.Primary,
            };
            getPdfItem.SetBinding(MenuItem.CommandProperty, "GetPdfCommand");
            ToolbarItems.Add(getPdfItem);

            // Priorities 0 to 3 keep the order fixed; without text, share keeps priority 3 and
            // follows PDF directly.
            if (_viewModel.IsDocumentTextExist)
            {
                var descriptionItem = new ToolbarItem
                {
                    Priority = 2,
                    Text = "Описание", IconImageSource = ShowDescriptionBtn.Source,
                    Order = ToolbarItemOrder.Primary,
                };
                descriptionItem.SetBinding(MenuItem.CommandProperty, "ShowDescriptionCommand");
                ToolbarItems.Add(descriptionItem);
            }

            var shareItem = new ToolbarItem
            {
                Priority = 3,
                Text = "Поделиться", IconImageSource = ShareBtn.Source,
                Order = ToolbarItemOrder.Primary,
            };
            shareItem.SetBinding(MenuItem.CommandProperty, "ShareCommand");
            ToolbarItems.Add(shareItem);
        }
    }
}
