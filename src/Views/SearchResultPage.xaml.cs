/*
 * Shows the results of a search that Shell navigation passes in as a URL-escaped JSON query
 * parameter named search. The Search setter decodes that parameter into the view model's
 * SearchObject, and OnAppearing then runs the view model's InitCommand. Tapping a result card
 * navigates to the document route with the card's number. On UWP, toolbar items bound to view
 * model commands are built in code. On other platforms, those items come from the XAML.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(Search), "search")] //Через данное свойство фиксируется переданный параметр (объект поиска)
    public partial class SearchResultPage : ContentPage
    {
        /// <summary>
        /// ViewModel страницы
        /// </summary>
        SearchResultViewModel _viewModel = new SearchResultViewModel();

        /// <summary>
        /// Конструктор
        /// </summary>
        public SearchResultPage()
        {
            InitializeComponent();
            // The bindings created here only resolve once BindingContext is assigned on the next
            // line, so the paths stay valid even though the items are built first.
            AddToolbarItems();

            BindingContext = _viewModel;
        }

        /// <summary>
        /// Переход на страницу
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, including a return from a document page, not only on the
            // first display.
            _viewModel.InitCommand.Execute(null);
        }

        /// <summary>
        /// Выбор карточки документа
        /// </summary>
        private async void DocumentsCollection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var document = DocumentsCollection.SelectedItem as Document;
            if (document is null)
                return;

            // The route parameter is the card's EoNumber.
            await Shell.Current.GoToAsync($"document?number={document.EoNumber}");
            // Setting SelectedItem to null raises SelectionChanged again, and the null check above
            // ends that second call; clearing the selection lets the same card be tapped again.
            DocumentsCollection.SelectedItem = null;    //т.к. в XAML свойство SelectionMode="Single", то ожидается костыль, который снимает выбор
        }

        /// <summary>
        /// Обработчик передачи значения параметра search
        /// </summary>
        public string Search
        {
            set
            {
                // Shell delivers the value still percent-encoded, so for example "%7B%7D" must
                // become "{}" before JSON parsing.
                var searchObjectJsonDecodedAsUrl = Uri.UnescapeDataString(value); //убираем из кодировки URL
                // Each assignment replaces the view model's SearchObject with a freshly
                // deserialized instance.
                _viewModel.SearchObject = JsonConvert.DeserializeObject<SearchObject>(searchObjectJsonDecodedAsUrl);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Добавляет новые элементы в шапку страницы (toolbar)
        /// </summary>
        private void AddToolbarItems()
        {
            //На Android элементы отображаются не в тулбаре, а выезжаем из под кнопки меню (...), 
            //поэтому такие элементы добавлены в XAML напрямую
            if (Device.RuntimePlatform == Device.UWP)
            {
                var addToFavoriteItem = new ToolbarItem
                {
                    Priority = 0,
                    Text = "Добавить в избранное",
                    IconImageSource = FavoriteBtn.Source,
                    Order = ToolbarItemOrder.Primary, //всегда отображаются сразу в шапке
                };
                // The binding path is the command's property name, resolved against the page's
                // BindingContext.
                addToFavoriteItem.SetBinding(ToolbarItem.CommandProperty, nameof(_viewModel.MarkFavoriteCommand));
                ToolbarItems.Add(addToFavoriteItem);


                var saveSearchItem = new ToolbarItem
                {
                    Priority = 1,
                    Text = "Сохранить поиск",
                    IconImageSource = SaveSearchBtn.Source,
                    Order = ToolbarItemOrder.Primary, //всегда отображаются сразу в шапке
                };
                saveSearchItem.SetBinding(ToolbarItem.CommandProperty, nameof(_viewModel.ShowAddSearchObjectControlCommand));
                ToolbarItems.Add(saveSearchItem);


                // The refresh item is added only when the idiom is neither phone nor tablet.
                if (Device.Idiom != TargetIdiom.Phone && Device.Idiom != TargetIdiom.Tablet)
                {
                    var refreshIconSource = new FontImageSource();
                    // A dynamic resource link, so the icon font follows later changes to
                    // IconsFontFamily.
                    refreshIconSource.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
                    var refreshIcon = Application.Current.Resources["RefreshIcon"] as OnPlatform<string>;
                    // Takes the glyph from the entry at index 2 of the RefreshIcon OnPlatform
                    // list, so that resource must define at least three entries.
                    refreshIconSource.Glyph = refreshIcon.Platforms[2].Value.ToString();
                    var colorConverter = new ColorTypeConverter();
                    var color = Application.Current.Resources["ToolbarIconColor"] as OnPlatform<Color>;
                    // Reads the colour text from entry 1 of ToolbarIconColor and converts it with
                    // the invariant-string converter.
                    refreshIconSource.Color = (Color)colorConverter.ConvertFromInvariantString(color.Platforms[1].Value.ToString());
                    var size = Application.Current.Resources["MainIconSize"] as OnPlatform<double>;
                    // The size is parsed from the text of entry 1 of MainIconSize.
                    refreshIconSource.Size = double.Parse(size.Platforms[1].Value.ToString());

                    var directRefreshItem = new ToolbarItem
                    {
                        Priority = 2,
                        Text = "Обновить",
                        IconImageSource = refreshIconSource,
                        Order = ToolbarItemOrder.Primary, //всегда отображаются сразу в шапке
                    };
                    // Bound by name to DirectRefreshCommand, like the other toolbar items.
                    directRefreshItem.SetBinding(ToolbarItem.CommandProperty, nameof(_viewModel.DirectRefreshCommand));
                    ToolbarItems.Add(directRefreshItem);
                }
            }
        }
    }
}
