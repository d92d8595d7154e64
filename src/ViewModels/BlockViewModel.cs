/*
 * Drives the document list for one block and category. It finds out whether that pair has a
 * subscription, offers four publication periods and loads pages of documents filtered by the
 * chosen period. InitCommand stores the subscription flag first and then fills the periods.
 * Selecting a period writes SearchTypeIndex, so LoadDocuments already has the flag when it decides
 * whether to look up fresh documents. Each loaded document is marked as favourite or new, and its
 * fresh entry is saved as viewed. SubscriptionCommand adds or deletes the local subscription
 * record and announces the change through MessagingCenter.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    /// <summary>
    /// Vue-модель для структуры
    /// </summary>
    public class BlockViewModel : DocumentsListViewModel
    {
        #region FIELDS

        private FontImageSource subscriptionIconFontSource = new FontImageSource();
        private string subscriptionText = string.Empty;
        private bool isSubscribedBlock;
        /// <summary>
        /// Both repositories are resolved through DependencyService on every access instead of
        /// being kept in a field.
        /// </summary>
        private SubscriptionRepository _subscriptionRepository => DependencyService.Get<SubscriptionRepository>();
        private SubscriptionDocumentsRepository _subscriptionDocumentsRepository => DependencyService.Get<SubscriptionDocumentsRepository>();

        /// <summary>
        /// Position of the chosen period in SearchTypes, 0 to 3 once the list is filled.
        /// LoadDocuments casts it to PeriodType to choose the date range.
        /// </summary>
        private int searchTypeIndex;
        private SearchType selectedSearchType;

        private ObservableCollection<SearchType> searchTypes = new ObservableCollection<SearchType>();
        private string searchedDocumentsText = string.Empty;
        #endregion

        #region PROPERTIES

        public Command SubscriptionCommand { get; set; }
        public Command InitCommand { get; set; }

        /// <summary>
        /// Filter shared by both commands and LoadDocuments. Block and Category must be assigned
        /// before InitCommand runs, because a null SearchObject makes each method throw.
        /// LoadDocuments overwrites the paging and date fields on every call.
        /// </summary>
        public SearchObject SearchObject { get; set; }

        public bool IsSubscribedBlock { get => isSubscribedBlock; set => SetProperty(ref isSubscribedBlock, value); }
        public string SubscriptionText { get => subscriptionText; set => SetProperty(ref subscriptionText, value); }
        public FontImageSource SubscriptionIconFontSource { get => subscriptionIconFontSource; set => SetProperty(ref subscriptionIconFontSource, value); }

        public ObservableCollection<SearchType> SearchTypes { get => searchTypes; set => SetProperty(ref searchTypes, value); }

        public int SearchTypeIndex
        {
            get => searchTypeIndex;
            set
            {
                SetProperty(ref searchTypeIndex, value);
                // Setting IsRefreshing reloads the list on every index change, even when the value
                // is the same. A period given before the periods are filled (the page's query) is
                // only kept: FillSearchTypes loads the list once the subscription flag is known.
                if (SearchTypes.Any())
                    IsRefreshing = true;
            }
        }
        public SearchType SelectedSearchType
        {
            get => selectedSearchType;
            // A null value is stored and announced, but SearchTypeIndex keeps its old value, so
            // the period does not change. A non-null value passes its Index through the
            // SearchTypeIndex setter.
            set
            {
                selectedSearchType = value;
                if (value != null)
                    SearchTypeIndex = value.Index;
                OnPropertyChanged(nameof(SelectedSearchType));
            }
        }
        public string SearchedDocumentsText { get => searchedDocumentsText; set => SetProperty(ref searchedDocumentsText, value); }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public BlockViewModel()
        {
            // The lambdas return at the first await, so exceptions have to be handled inside the
            // methods.
            InitCommand = new Command(async () => await ExecuteInitCommand());
            SubscriptionCommand = new Command(async () => await ExecuteSubscriptionCommand());
        }

        #region COMMANDS

        /// <summary>
        /// Команда для инициализации при входе на страницу
        /// </summary>
        private async Task ExecuteInitCommand()
        {
            try
            {
                // This method has no IsBusy guard. A repeated InitCommand calls
                // ResetFreshDocumentsAsync again and rebuilds the period list, which keeps the
                // current SearchTypeIndex.
                IsSubscribedBlock = await SubscriptionService.ResetFreshDocumentsAsync(SearchObject.Block, SearchObject.Category);
                FillSearchTypes();
                if (IsSubscribedBlock)
                {
                    SubscriptionText = "Отписаться";
                    SetNewSubscribeIconSource(IconsHelper.NotificationIcon);
                }
                else
                {
                    SubscriptionText = "Подписаться";
                    SetNewSubscribeIconSource(IconsHelper.NoneNotificationIcon);
                }
            }
            catch (Exception ex) { LogService.LogError(ex); }
        }

        /// <summary>
        /// Команда для подписки/отписки документов по категории
        /// </summary>
        private async Task ExecuteSubscriptionCommand()
        {
            // A second tap while a repository call is running is dropped, not queued.
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                // The branch follows the cached flag rather than a fresh repository check, so the
                // local state decides whether this call adds or deletes.
                if (IsSubscribedBlock)
                {
                    var subscriptions = await _subscriptionRepository.GetItemsAsync();
                    // Single throws unless exactly one subscription matches block and category;
                    // the exception is logged and the toggle state stays as it was.
                    var subscription = subscriptions.Single(sb => sb.BlockCode == SearchObject.Block &&
                                                            sb.CategoryCode == SearchObject.Category);
                    await SubscriptionService.DeleteSubscription(subscription, _subscriptionRepository);
                    IsSubscribedBlock = false;
                    SubscriptionText = "Подписаться";
                    SetNewSubscribeIconSource(IconsHelper.NoneNotificationIcon);
                    // The sender is Application.Current, so a listener has to subscribe with the
                    // Application sender type, this message name and a Subscription argument.
                    MessagingCenter.Send(Application.Current, "DeleteSubscription", subscription);
                }
                else
                {
                    // The name is taken from the page Title at the moment of subscribing. Flag,
                    // text and icon change only after AddItemAsync returns, so a failed insert
                    // leaves the button as it was.
                    var subscription = new Subscription() { BlockCode = SearchObject.Block, CategoryCode = SearchObject.Category, Name = Title };
                    await _subscriptionRepository.AddItemAsync(subscription);
                    IsSubscribedBlock = true;
                    SubscriptionText = "Отписаться";
                    SetNewSubscribeIconSource(IconsHelper.NotificationIcon);
                    MessagingCenter.Send(Application.Current, "AddSubscription", subscription);
                }
            }
            catch (Exception ex) { LogService.LogError(ex); }
            // This is not in a finally block, but the catch means the line is still reached after
            // any exception.
            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Rebuilds the four period entries with labels for today's date and selects the entry at
        /// SearchTypeIndex.
        /// </summary>
        private void FillSearchTypes()
        {
            // ru-RU supplies Russian month names, and MonthGenitiveNames gives the form used after
            // a day number. U+202F is a narrow no-break space that keeps day, month and year
            // together on one line.
            var culture = CultureInfo.GetCultureInfo("ru-RU");
            var DateNow = DateTime.Now;

            // Weeks start on Monday, and DayOfWeek counts Sunday as 0, so Sunday is treated as 7.
            // On a Wednesday (3) the start is 3 - 1 = 2 days back and the end 7 - 3 = 4 days
            // ahead, giving Monday to Sunday. On a Sunday the start is 6 days back and the end is
            // today.
            var weekStart = DateNow.AddDays(-(DateNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateNow.DayOfWeek) + 1);
            var weekEnd = DateNow.AddDays(7 - (DateNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateNow.DayOfWeek));
            // On 15 April the start moves back 14 days to 1 April, and the end moves forward 30 -
            // 15 = 15 days to 30 April. Only dates are printed, although each value keeps the
            // current time of day.
            var monthStart = DateNow.AddDays(-DateNow.Day + 1);
            var monthEnd = DateNow.AddDays(DateTime.DaysInMonth(DateNow.Year, DateNow.Month) - DateNow.Day);

            // Index is read and then incremented, so the entries get 0, 1, 2 and 3 in list order.
            int index = 0;
            SearchTypes = new ObservableCollection<SearchType>
            {
                new SearchType{ Name = "Все", Index = index++ },
                new SearchType{ Name = "Сегодня, " + DateNow.ToString("dd", culture) +
                "\u202f" + culture.DateTimeFormat.MonthGenitiveNames[DateNow.Month - 1] +
                "\u202f" + DateNow.ToString("yyyy", culture) + "г.", Index = index++ },
                new SearchType{ Name = "Неделя, " + weekStart.ToString("dd.MM.yyyy", culture) + " - " + weekEnd.ToString("dd.MM.yyyy", culture), Index = index++ },
                new SearchType{ Name = "Месяц, " + monthStart.ToString("dd.MM.yyyy", culture) + " - " + monthEnd.ToString("dd.MM.yyyy", culture), Index = index++ }
            };
            // SearchTypeIndex must be between 0 and 3 here. Any other value makes the indexer
            // throw, which ExecuteInitCommand logs before the subscription text is set.
            SelectedSearchType = SearchTypes[SearchTypeIndex];
        }

        protected override async Task LoadDocuments()
        {
            // The same SearchObject is reused for every page, so its paging fields are refreshed
            // on each load.
            SearchObject.Index = PageNumber;
            SearchObject.PageSize = SingleLoadLimit;

            var DateNow = DateTime.Now;
            // These ranges repeat the ones printed in the FillSearchTypes labels. The cast ties a
            // list position to a PeriodType value, so reordering either side changes which range a
            // label loads. Any value other than Day, Week or Month clears both dates, and no date
            // filter is sent.
            switch ((PeriodType)SearchTypeIndex)
            {
                case PeriodType.Day: //#Сегодня
                    {
                        // Both ends are the same moment, including the current time of day.
                        SearchObject.PublishDateFrom = DateNow;
                        SearchObject.PublishDateTo = DateNow;
                        break;
                    }
                case PeriodType.Week: //#НаНеделе
                    {
                        SearchObject.PublishDateFrom = DateNow.AddDays(-(DateNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateNow.DayOfWeek) + 1);
                        SearchObject.PublishDateTo = DateNow.AddDays(7 - (DateNow.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateNow.DayOfWeek));
                        break;
                    }
                case PeriodType.Month: //#НаМесяце
                    {
                        SearchObject.PublishDateFrom = DateNow.AddDays(-DateNow.Day + 1);
                        SearchObject.PublishDateTo = DateNow.AddDays(DateTime.DaysInMonth(DateNow.Year, DateNow.Month) - DateNow.Day);
                        break;
                    }
                default:
                    {
                        SearchObject.PublishDateFrom = null;
                        SearchObject.PublishDateTo = null;
                        break;
                    }
            }

            try
            {
                //#Получаем количество для отображения
                var searchedDocumentsCount = await DocumentApiConnector.GetDocumentsCountAsync(SearchObject);
                //#Получаем список для отображения
                var documents = await DocumentApiConnector.GetDocumentsAsync(SearchObject);
                // The list is cleared only after both requests succeed, so a failed first-page
                // load leaves the earlier documents in place. Later pages are appended.
                if (PageNumber == 1) Documents.Clear();
                // An empty page adds nothing but still updates the count text.
                if (documents.Any())
                {
                    Subscription subscription = null;
                    // Fresh documents are looked up only for a subscribed pair. Otherwise
                    // freshDocuments stays empty and no document is marked new.
                    if (IsSubscribedBlock)
                    {
                        subscription = await _subscriptionRepository.GetItemAsync(SearchObject.Block, SearchObject.Category);
                    }
                    var freshDocuments = new List<SubscriptionDocument>();
                    if (subscription != null)
                    {
                        freshDocuments = await _subscriptionDocumentsRepository.GetNotViewedItemsAsync(subscription.Id);
                    }
                    foreach (var doc in documents)
                    {
                        // One favourites lookup per document, keyed by EoNumber.
                        var favorite = await FavoriteRepository.GetItemAsync(doc.EoNumber);
                        doc.IsFavorite = favorite != null;

                        // Matched by EoNumber, and only the first matching entry is marked.
                        var freshDoc = freshDocuments.FirstOrDefault(d => d.EoNumber == doc.EoNumber);
                        if (freshDoc != null)
                        {
                            doc.IsNew = true;

                            // The entry is saved as viewed the first time the document appears in
                            // the list, not when it is opened.
                            freshDoc.Viewed = true;
                            await _subscriptionDocumentsRepository.UpdateItemAsync(freshDoc);
                        }
                    }
                    Documents.AddRange(documents);
                }
                // Set after every successful load, including an empty page. After an exception the
                // previous text stays.
                SearchedDocumentsText = string.Format("Найдено документов: {0}", searchedDocumentsCount);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
                // Rethrown so that a failed append takes its page number back.
                throw;
            }
        }

        /// <summary>
        /// Each call builds a new FontImageSource, so the bound property receives a new reference.
        /// Font, colour and size come from application resources through OnPlatform conversions,
        /// and a missing key makes the lookup throw.
        /// </summary>
        private void SetNewSubscribeIconSource(char[] glyph)
        {
            SubscriptionIconFontSource = new FontImageSource()
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["IconsFontFamily"],
                Color = (OnPlatform<Color>)Application.Current.Resources["ToolbarIconColor"],
                Size = (OnPlatform<double>)Application.Current.Resources["MainIconSize"],
                Glyph = new string(glyph)
            };
        }
    }
}
