/*
 * Backs a document search form: it loads authorities and document types, lets the user filter and
 * pick from them, holds number, name, text and three date-range criteria, and turns them into a
 * SearchObject. InitCommand has to run before the lists are usable. It fills the private source
 * lists _authorities and _documentTypes and copies them through the Fill methods into the bound
 * observable collections. Only then does it apply a saved SelectedSearchObject, because each Fill
 * call clears the current selection. Search and save both build the filter with
 * CreateSearchObjectByFields: search serializes it into the searchresult route, and save stores it
 * in the repository under a name the user enters.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Repositories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        /// <summary>
        /// Expression-bodied, so DependencyService is asked again on every access rather than once
        /// per instance.
        /// </summary>
        AuthorityApiConnector _authorityApiConnector => DependencyService.Get<AuthorityApiConnector>();
        DocumentTypeApiConnector _documentTypeApiConnector => DependencyService.Get<DocumentTypeApiConnector>();
        /// <summary>
        /// Unlike the two connectors above, this field is resolved once, when the view model is
        /// constructed.
        /// </summary>
        SearchObjectRepository _searchObjectRepository = DependencyService.Get<SearchObjectRepository>();

        /// <summary>
        /// Первая загрузка
        /// </summary>
        bool isFirstLoad = true;

        #region UI

        public SearchViewModel()
        {
            Title = "ПОИСК";

            IsShowAuthoritiesControl = false;

            SelectedAuthorityText = "Принявший орган";
            SelectedDocumentTypesText = "Вид документа";

            NewSearchObjectName = string.Empty;

            Authorities = new ObservableRangeCollection<Authority>();
            DocumentTypes = new ObservableRangeCollection<DocumentType>();
            SelectedDocumentTypes = new ObservableRangeCollection<object>();

            #region Commands

            // Async work is wrapped in lambdas so the Command runs it; exceptions not caught
            // inside the Execute methods are not observed by the caller.
            InitCommand = new Command(async () => await ExecuteInitCommand());

            ShowSearchListCommand = new Command(async () => await ExecuteShowSearchListCommand());

            ChangeDocumentTypesCommand = new Command(ExecuteChangeDocumentTypesCommand);
            ShowDocumentTypesControlCommand = new Command(ExecuteShowDocumentTypesControlCommand);
            HideDocumentTypesControlCommand = new Command(ExecuteHideDocumentTypesControlCommand);
            RefreshDocumentTypesCommand = new Command(async () => await ExecuteRefreshDocumentTypesCommand());

            ChangeAuthorityCommand = new Command(ExecuteChangeAuthorityCommand);
            ShowAuthoritiesControlCommand = new Command(ExecuteShowAuthoritiesControlCommand);
            HideAuthoritiesControlCommand = new Command(ExecuteHideAuthoritiesControlCommand);
            RefreshAuthoritiesCommand = new Command(async () => await ExecuteRefreshAuthoritiesCommand());

            ShowAddSearchObjectControlCommand = new Command(ExecuteShowAddSearchObjectControlCommand);
            HideAndSaveAddSearchObjectControlCommand = new Command(async () => await ExecuteHideAndSaveAddSearchObjectControlCommand());
            HideAddSearchObjectControlCommand = new Command(ExecuteHideAddSearchObjectControlCommand);

            SearchCommand = new Command(async () => await ExecuteSearchCommand());
            ResetCommand = new Command(ExecuteResetCommand);

            #endregion
        }

        #region Commands

        /// <summary>
        /// Инициализировать
        /// </summary>
        async Task ExecuteInitCommand()
        {
            // Repeated InitCommand calls are ignored while one is running, so the lists are not
            // loaded twice in parallel.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Dates are reset only on the first successful entry, so ranges the user set
                // survive later InitCommand calls.
                if (isFirstLoad)
                {
                    ResetDates();
                    isFirstLoad = false;
                }

                // An empty Authorities collection triggers a load, including one that a search
                // filter emptied; a non-empty one is kept as is.
                if (Authorities.Count == 0)
                {
                    _authorities = await _authorityApiConnector.GetItemsAsync();

                    // An empty cached result falls back to the refreshing call, so the list is not
                    // left empty when the cache has nothing.
                    if (_authorities.Count == 0)
                    {
                        _authorities = await _authorityApiConnector.RefeshAndGetItemsAsync();
                    }

                    FillAuthoritiesCollection();
                }

                if (DocumentTypes.Count == 0)
                {
                    _documentTypes = await _documentTypeApiConnector.GetAllItemsAsync();

                    if (_documentTypes.Count == 0)
                    {
                        _documentTypes = await _documentTypeApiConnector.RefeshAndGetAllItemsAsync();
                    }

                    FillDocumentTypesCollection();
                }

                // Must come after both Fill calls, because FillAuthoritiesCollection nulls
                // SelectedAuthority and FillDocumentTypesCollection clears SelectedDocumentTypes;
                // applying the saved object first would be wiped out.
                FillFieldsFromSearchObject();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Clears all three date ranges. Errors from Reset are swallowed. The busy state is left
        /// to the caller, so ExecuteInitCommand stays guarded until its lists are loaded.
        /// </summary>
        void ResetDates()
        {
            try
            {
                DocumentSignDate.Reset();
                DocumentPublicationDate.Reset();
                DocumentRegDate.Reset();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Показать список поисковых параметров
        /// </summary>
        async Task ExecuteShowSearchListCommand()
        {
            // Navigates to the searchobjects route; no parameters are passed.
            await Shell.Current.GoToAsync($"searchobjects");
        }

        /// <summary>
        /// Saves the current criteria as a named SearchObject. With an empty name nothing is saved
        /// and the add panel stays open.
        /// </summary>
        async Task ExecuteHideAndSaveAddSearchObjectControlCommand()
        {
            if (!string.IsNullOrEmpty(NewSearchObjectName))
            {
                var searchObject = CreateSearchObjectByFields();
                searchObject.Name = NewSearchObjectName;
                await _searchObjectRepository.AddItemAsync(searchObject);
                IsShowAddSearchObjectControl = false;
            }
        }

        void ExecuteHideAddSearchObjectControlCommand()
        {
            IsShowAddSearchObjectControl = false;
        }

        void ExecuteShowAddSearchObjectControlCommand()
        {
            // The name is cleared each time the panel opens, so a previous name is not reused by
            // accident.
            NewSearchObjectName = string.Empty;
            IsShowAddSearchObjectControl = true;
        }

        bool isShowAddSearchObjectControl;

        SearchObject _selectedSearchObject;
        public SearchObject SelectedSearchObject
        {
            get => _selectedSearchObject;
            set
            {
                SetProperty(ref _selectedSearchObject, value);
            }
        }

        /// <summary>
        /// Copies a saved SearchObject back into the form fields; it does nothing when
        /// SelectedSearchObject is null. Null dates leave the current range values untouched rather
        /// than clearing them, while the text fields are always overwritten.
        /// </summary>
        void FillFieldsFromSearchObject()
        {
            if (SelectedSearchObject != null)
            {
                if (SelectedSearchObject.SignatoryAuthorityId != null)
                {
                    // Matches by Id within the currently filtered Authorities. An Id that is not
                    // shown gives null, and more than one match makes SingleOrDefault throw, which
                    // ExecuteInitCommand's catch logs.
                    SelectedAuthority = Authorities.SingleOrDefault(au => au.Id == SelectedSearchObject.SignatoryAuthorityId.Value);
                }

                if (!string.IsNullOrEmpty(SelectedSearchObject.DocumentTypes))
                {
                    SelectedDocumentTypes.Clear();
                    // DocumentTypes is the comma-joined, upper-cased Id list written by
                    // CreateSearchObjectByFields. For example, "A,B" selects the shown types whose
                    // upper-cased Id string is exactly A or B; any Id not currently in
                    // DocumentTypes is dropped.
                    var docTypes = SelectedSearchObject.DocumentTypes.Split(',');
                    SelectedDocumentTypes.AddRange(DocumentTypes.Where(dt => docTypes.Contains(dt.Id.ToString().ToUpperInvariant())));
                }

                Number = SelectedSearchObject.Number;


                if (SelectedSearchObject.DocumentDateFrom != null)
                {
                    DocumentSignDate.SetFromDate(SelectedSearchObject.DocumentDateFrom.Value);
                }

                if (SelectedSearchObject.DocumentDateTo != null)
                {
                    DocumentSignDate.SetToDate((SelectedSearchObject.DocumentDateTo.Value));
                }



                Name = SelectedSearchObject.DocumentName;

                if (SelectedSearchObject.PublishDateFrom != null)
                {
                    DocumentPublicationDate.SetFromDate(SelectedSearchObject.PublishDateFrom.Value);
                }

                if (SelectedSearchObject.PublishDateTo != null)
                {
                    DocumentPublicationDate.SetToDate((SelectedSearchObject.PublishDateTo.Value));
                }


                EoNumber = SelectedSearchObject.EoNumber;

                if (SelectedSearchObject.RegDateFrom != null)
                {
                    DocumentRegDate.SetFromDate(SelectedSearchObject.RegDateFrom.Value);
                }

                if (SelectedSearchObject.RegDateTo != null)
                {
                    DocumentRegDate.SetToDate((SelectedSearchObject.RegDateTo.Value));
                }

                RegNumber = SelectedSearchObject.RegNumber;
            }
        }

        /// <summary>
        /// Произвести поиск
        /// </summary>
        async Task ExecuteSearchCommand()
        {
            // The filter travels as a query parameter, so the JSON is percent-escaped to keep
            // characters such as & and = from breaking the route string.
            var encodedFilter = Uri.EscapeDataString(JsonConvert.SerializeObject(CreateSearchObjectByFields()));

            await Shell.Current.GoToAsync($"searchresult?search={encodedFilter}");
        }

        /// <summary>
        /// Builds a fresh SearchObject from the current form state. Date bounds the user has not
        /// selected are left unset, so only chosen bounds reach the filter.
        /// </summary>
        SearchObject CreateSearchObjectByFields()
        {
            var searchObject = new SearchObject();

            searchObject.SignatoryAuthorityId = SelectedAuthority?.Id;

            // Aggregate without a seed throws on an empty sequence, so the Any check is needed.
            // Two selected types with Id strings a and b give "A,B". Items are cast to
            // DocumentType because the selection collection holds plain objects.
            searchObject.DocumentTypes = SelectedDocumentTypes.Any() ? SelectedDocumentTypes.Select(dt => (dt as DocumentType).Id.ToString().ToUpperInvariant()).Aggregate((a, b) => $"{a},{b}") : string.Empty;

            searchObject.Number = Number;
            // A fixed value is sent for every search; no form field changes it.
            searchObject.NumberSearchType = 3;

            if (DocumentSignDate.IsFromDateSelected)
            {
                searchObject.DocumentDateFrom = DocumentSignDate.DateFrom;
            }

            if (DocumentSignDate.IsToDateSelected)
            {
                searchObject.DocumentDateTo = DocumentSignDate.DateTo;
            }

            searchObject.DocumentName = Name;

            if (DocumentPublicationDate.IsFromDateSelected)
            {
                searchObject.PublishDateFrom = DocumentPublicationDate.DateFrom;
            }

            if (DocumentPublicationDate.IsToDateSelected)
            {
                searchObject.PublishDateTo = DocumentPublicationDate.DateTo;
            }

            searchObject.EoNumber = EoNumber;

            if (DocumentRegDate.IsFromDateSelected)
            {
                searchObject.RegDateFrom = DocumentRegDate.DateFrom;
            }

            if (DocumentRegDate.IsToDateSelected)
            {
                searchObject.RegDateTo = DocumentRegDate.DateTo;
            }

            searchObject.RegNumber = RegNumber;

            searchObject.Text = Text;

            return searchObject;
        }

        /// <summary>
        /// Сбросить параметры поиска
        /// </summary>
        void ExecuteResetCommand()
        {
            // Cleared before the refresh below, so document types are reloaded for no authority
            // rather than for the old one.
            SelectedAuthority = null;

            // Execute starts the async refresh without awaiting it, so the field resets below run
            // before the reload finishes. The reload clears SelectedDocumentTypes through
            // FillDocumentTypesCollection.
            RefreshDocumentTypesCommand.Execute(null);

            ResetDates();


            Number = string.Empty;
            Name = string.Empty;
            EoNumber = string.Empty;
            RegNumber = string.Empty;
            Text = string.Empty;
        }

        /// <summary>
        /// Скрыть выбор видов документов
        /// </summary>
        void ExecuteHideDocumentTypesControlCommand()
        {
            IsShowDocumentTypesControl = false;
        }

        /// <summary>
        /// Показать выбор видов документов
        /// </summary>
        void ExecuteShowDocumentTypesControlCommand()
        {
            IsShowDocumentTypesControl = true;
            // The refreshing flag is cleared whenever the picker opens, so a stale true value from
            // earlier does not carry over.
            IsDocTypesRefreshing = false;
        }

        /// <summary>
        /// Применить выбранные виды документов
        /// </summary>
        void ExecuteChangeDocumentTypesCommand()
        {
            // Joins the selected names with ", ", for example "Закон, Указ"; with no selection it
            // falls back to the placeholder, which the setter shows in gray.
            SelectedDocumentTypesText = SelectedDocumentTypes.Any()
                ? SelectedDocumentTypes.Select(dt => ((DocumentType)dt).Name).Aggregate((a, b) => $"{a}, {b}")
                : "Вид документа";
        }

        /// <summary>
        /// Скрыть выбор ОГВ
        /// </summary>
        void ExecuteHideAuthoritiesControlCommand()
        {
            IsShowAuthoritiesControl = false;

            // Closing the authority picker reloads document types for the authority chosen there,
            // which also drops any document types that were selected.
            RefreshDocumentTypesCommand.Execute(null);
        }

        /// <summary>
        /// Показать выбор ОГВ
        /// </summary>
        void ExecuteShowAuthoritiesControlCommand()
        {
            IsShowAuthoritiesControl = true;
            IsAuthoritiesRefreshing = false;
        }

        /// <summary>
        /// Применить выбранный ОГВ
        /// </summary>
        void ExecuteChangeAuthorityCommand()
        {
            // Only updates the label; SelectedAuthority itself is set by the binding.
            SelectedAuthorityText = SelectedAuthority != null
                ? SelectedAuthority.Name 
                : "Принявший орган";
        }

        /// <summary>
        /// Обновить коллекцию видов документов
        /// </summary>
        async Task ExecuteRefreshDocumentTypesCommand()
        {
            try
            {
                // Passes SelectedAuthority, which may be null when none is chosen, to scope the
                // types to that authority.
                _documentTypes = await _documentTypeApiConnector.GetItemsAsync(SelectedAuthority);

                FillDocumentTypesCollection();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                // The flag is cleared in finally, so it also goes back to false after a failed
                // load.
                IsDocTypesRefreshing = false;
            }
        }

        /// <summary>
        /// Обновить коллекцию ОГВ
        /// </summary>
        async Task ExecuteRefreshAuthoritiesCommand()
        {
            try
            {
                // Uses the refreshing call directly, unlike ExecuteInitCommand, which tries the
                // cached GetItemsAsync first.
                _authorities = await _authorityApiConnector.RefeshAndGetItemsAsync();

                FillAuthoritiesCollection();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsAuthoritiesRefreshing = false;
            }
        }

        /// <summary>
        /// Заполнить коллекцию ОГВ
        /// </summary>
        void FillAuthoritiesCollection()
        {
            // Filtering needs at least two characters. With "м" the full list is shown; with "ми"
            // only names containing "МИ" after invariant upper-casing remain, so the match ignores
            // case.
            bool isSearchTextLongEnough = !string.IsNullOrEmpty(SearchAuthorityText) && SearchAuthorityText.Length > 1;

            Authorities.Clear();
            // Any refill drops the selection, because the chosen authority may no longer be in the
            // filtered list.
            SelectedAuthority = null;

            if (isSearchTextLongEnough)
            {
                Authorities.AddRange(_authorities.Where(au => au.Name.ToUpperInvariant().Contains(SearchAuthorityText.ToUpperInvariant())));
            }
            else
            {
                Authorities.AddRange(_authorities);
            }
        }

        /// <summary>
        /// Заполнить коллекцию видов документов
        /// </summary>
        void FillDocumentTypesCollection()
        {
            bool isSearchTextLongEnough = !string.IsNullOrEmpty(SearchDocumentTypeText) && SearchDocumentTypeText.Length > 1;

            DocumentTypes.Clear();
            // As with authorities, refilling always empties the selection, including after a pure
            // filter change.
            SelectedDocumentTypes.Clear();

            if (isSearchTextLongEnough)
            {
                DocumentTypes.AddRange(_documentTypes.Where(au => au.Name.ToUpperInvariant().Contains(SearchDocumentTypeText.ToUpperInvariant())));
            }
            else
            {
                DocumentTypes.AddRange(_documentTypes);
            }
        }

        #endregion

        #region Authorities

        bool isShowAuthoritiesControl;
        /// <summary>
        /// Показать элементы управления выбора ОГВ
        /// </summary>
        public bool IsShowAuthoritiesControl
        {
            get => isShowAuthoritiesControl;
            set => SetProperty(ref isShowAuthoritiesControl, value);
        }

        string searchAuthorityText = string.Empty;
        /// <summary>
        /// Текст поиска ОГВ
        /// </summary>
        public string SearchAuthorityText
        {
            get => searchAuthorityText;
            set
            {
                SetProperty(ref searchAuthorityText, value);
                // Refilters on every set, even when the value is unchanged, and each refill nulls
                // SelectedAuthority.
                FillAuthoritiesCollection();
            }
        }

        /// <summary>
        /// Коллекция ОГВ
        /// </summary>
        public ObservableRangeCollection<Authority> Authorities { get; set; }

        Authority selectedAuthority;
        /// <summary>
        /// Выбранное ОГВ
        /// </summary>
        public Authority SelectedAuthority
        {
            get => selectedAuthority;
            set
            {
                SetProperty(ref selectedAuthority, value);
            }
        }

        Color selectedAuthorityColor = Color.Gray;
        public Color SelectedAuthorityColor
        {
            get => selectedAuthorityColor;
            set => SetProperty(ref selectedAuthorityColor, value);
        }

        string selectedAuthorityText = "Принявший орган";
        public string SelectedAuthorityText
        {
            get => selectedAuthorityText;
            set
            {
                // The placeholder text switches the label to gray and any real value to black; the
                // color is set before the text changes.
                if (value == "Принявший орган")
                {
                    SelectedAuthorityColor = Color.Gray;
                }
                else
                {
                    SelectedAuthorityColor = Color.Black;
                }

                SetProperty(ref selectedAuthorityText, value);
            }
        }

        /// <summary>
        /// Команда: Применить выбранные ОГВ
        /// </summary>
        public Command ChangeAuthorityCommand { get; set; }

        /// <summary>
        /// Команда: Показать коллекцию ОГВ
        /// </summary>
        public Command ShowAuthoritiesControlCommand { get; set; }

        /// <summary>
        /// Команда: Скрыть коллекцию ОГВ
        /// </summary>
        public Command HideAuthoritiesControlCommand { get; set; }

        /// <summary>
        /// Команда: Обновить коллекцию ОГВ
        /// </summary>
        public Command RefreshAuthoritiesCommand { get; set; }

        #endregion

        #region DocumentTypes

        bool isShowDocumentTypesControl;
        /// <summary>
        /// Показать элементы управления выбора видов документов
        /// </summary>
        public bool IsShowDocumentTypesControl
        {
            get => isShowDocumentTypesControl;
            set => SetProperty(ref isShowDocumentTypesControl, value);
        }

        string searchDocumentTypeText = string.Empty;
        /// <summary>
        /// Текст поиска по видам документов
        /// </summary>
        public string SearchDocumentTypeText
        {
            get => searchDocumentTypeText;
            set
            {
                SetProperty(ref searchDocumentTypeText, value);
                // Each set refilters and so clears SelectedDocumentTypes.
                FillDocumentTypesCollection();
            }
        }

        /// <summary>
        /// Коллекция видов документов
        /// </summary>
        public ObservableRangeCollection<DocumentType> DocumentTypes { get; set; }

        /// <summary>
        /// Коллекция выбранных видов документов
        /// </summary>
        public ObservableRangeCollection<object> SelectedDocumentTypes { get; set; }

        Color selectedDocumentTypesColor = Color.Gray;
        public Color SelectedDocumentTypesColor
        {
            get => selectedDocumentTypesColor;
            set => SetProperty(ref selectedDocumentTypesColor, value);
        }

        string selectedDocumentTypesText = "Вид документа";
        /// <summary>
        /// Текст выбранных видов документов
        /// </summary>
        public string SelectedDocumentTypesText
        {
            get => selectedDocumentTypesText;
            set
            {
                // Same placeholder rule as SelectedAuthorityText: gray for "Вид документа", black
                // otherwise.
                if (value == "Вид документа")
                {
                    SelectedDocumentTypesColor = Color.Gray;
                }
                else
                {
                    SelectedDocumentTypesColor = Color.Black;
                }
                SetProperty(ref selectedDocumentTypesText, value);
            }
        }

        /// <summary>
        /// Команда: Применить выбранные виды документов
        /// </summary>
        public Command ChangeDocumentTypesCommand { get; set; }

        /// <summary>
        /// Команда: Показать коллекцию видов документов
        /// </summary>
        public Command ShowDocumentTypesControlCommand { get; set; }

        /// <summary>
        /// Команда: Скрыть коллекцию видов документов
        /// </summary>
        public Command HideDocumentTypesControlCommand { get; set; }

        /// <summary>
        /// Команда: Обновить коллекцию видов документов
        /// </summary>
        public Command RefreshDocumentTypesCommand { get; set; }

        #endregion

        #region Dates

        public DatePeriodModel documentSignDate = new DatePeriodModel() { Title = "Дата подписания" };
        /// <summary>
        /// Дата подписания
        /// </summary>
        public DatePeriodModel DocumentSignDate
        {
            get => documentSignDate;
            set => SetProperty(ref documentSignDate, value);
        }

        public DatePeriodModel documentPublicationDate = new DatePeriodModel() { Title = "Дата опубликования" };
        /// <summary>
        /// Дата публикации
        /// </summary>
        public DatePeriodModel DocumentPublicationDate
        {
            get => documentPublicationDate;
            set => SetProperty(ref documentPublicationDate, value);
        }

        public DatePeriodModel documentRegDate = new DatePeriodModel() { Title = "Дата регистрации в Минюст" };
        /// <summary>
        /// Дата регистрации
        /// </summary>
        public DatePeriodModel DocumentRegDate
        {
            get => documentRegDate;
            set => SetProperty(ref documentRegDate, value);
        }

        #endregion

        #region Text values

        string number = string.Empty;
        /// <summary>
        /// Номер документа
        /// </summary>
        public string Number
        {
            get => number;
            set => SetProperty(ref number, value);
        }

        string name = string.Empty;
        /// <summary>
        /// Название документа
        /// </summary>
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        string text = string.Empty;
        /// <summary>
        /// Текст документа
        /// </summary>
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        string eoNumber = string.Empty;
        /// <summary>
        /// НПА
        /// </summary>
        public string EoNumber
        {
            get => eoNumber;
            set => SetProperty(ref eoNumber, value);
        }

        string regNumber = string.Empty;
        /// <summary>
        /// Регистрационный номер в Минюст
        /// </summary>
        public string RegNumber
        {
            get => regNumber;
            set => SetProperty(ref regNumber, value);
        }

        bool isAuthoritiesRefreshing;
        /// <summary>
        /// Обновляется ли список ОГВ
        /// </summary>
        public bool IsAuthoritiesRefreshing
        {
            get => isAuthoritiesRefreshing;
            set => SetProperty(ref isAuthoritiesRefreshing, value);
        }

        bool isDoctypesRefreshing;
        /// <summary>
        /// Обновляется ли список видов документов
        /// </summary>
        public bool IsDocTypesRefreshing
        {
            get => isDoctypesRefreshing;
            set => SetProperty(ref isDoctypesRefreshing, value);
        }

        #endregion

        #region SearchObjects

        /// <summary>
        /// Bound to ExecuteShowSearchListCommand in the constructor.
        /// </summary>
        public Command ShowSearchListCommand { get; set; }

        #endregion

        #region AddSearchObjectProperties

        string newSearchObjectName = string.Empty;
        public string NewSearchObjectName
        {
            get => newSearchObjectName;
            set => SetProperty(ref newSearchObjectName, value);
        }

        /// <summary>
        /// Its backing field isShowAddSearchObjectControl is declared next to the add-panel
        /// commands further up.
        /// </summary>
        public bool IsShowAddSearchObjectControl
        {
            get => isShowAddSearchObjectControl;
            set => SetProperty(ref isShowAddSearchObjectControl, value);
        }

        public Command ShowAddSearchObjectControlCommand { get; set; }
        public Command HideAndSaveAddSearchObjectControlCommand { get; set; }
        public Command HideAddSearchObjectControlCommand { get; set; }

        #endregion

        /// <summary>
        /// Команда инициализации
        /// </summary>
        public Command InitCommand { get; set; }

        /// <summary>
        /// Команда запуска поиска
        /// </summary>
        public Command SearchCommand { get; set; }

        /// <summary>
        /// Команда очистки введенных данных
        /// </summary>
        public Command ResetCommand { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// ОГВ
        /// </summary>
        IList<Authority> _authorities = new List<Authority>();

        /// <summary>
        /// Типы документов
        /// </summary>
        IList<DocumentType> _documentTypes = new List<DocumentType>();

        #endregion

    }
}
