/*
 * Drives a search results page. LoadDocuments fetches results a page at a time into the inherited
 * Documents list and flags each document already in the favorites store. MarkFavoriteCommand saves
 * every unflagged document as a favorite, links it to the main compilation and opens a panel
 * offering the user's own compilations. Closing that panel links all documents to each selected
 * compilation. A second panel saves the current SearchObject under a new name.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class SearchResultViewModel : DocumentsListViewModel
    {
        /// <summary>
        /// Resolved once when the view model is built, while the three repositories below are
        /// fetched from DependencyService again on every access.
        /// </summary>
        private SearchObjectRepository _searchObjectRepository = DependencyService.Get<SearchObjectRepository>();
        private FavoriteRepository _favoriteRepository => DependencyService.Get<FavoriteRepository>();
        private FavoriteCompilationRepository _favoriteCompilationRepository => DependencyService.Get<FavoriteCompilationRepository>();
        private CompilationRepository _compilationRepository => DependencyService.Get<CompilationRepository>();


        private bool isShowCompilationsControl;
        private bool isUserCompilationsExist;
        private string compilationsControlHeaderText = string.Empty;
        private string compilationsControlButtonText = string.Empty;
        private string searchedDocumentsText = string.Empty;
        private string newSearchObjectName = string.Empty;
        private bool isShowAddSearchObjectControl;
        private string emptyDocsListText = string.Empty;

        public SearchObject SearchObject { get; set; }
        public ObservableRangeCollection<Compilation> Compilations { get; set; }
        /// <summary>
        /// Typed as object so a multi-select control can bind to it directly; items are cast back
        /// to Compilation when the panel closes.
        /// </summary>
        public ObservableCollection<object> SelectedCompilations { get; set; }
        public bool IsShowCompilationsControl
        {
            get => isShowCompilationsControl;
            set => SetProperty(ref isShowCompilationsControl, value);
        }
        public bool IsUserCompilationsExist
        {
            get => isUserCompilationsExist;
            set => SetProperty(ref isUserCompilationsExist, value);
        }
        public string CompilationsControlHeaderText
        {
            get => compilationsControlHeaderText;
            set => SetProperty(ref compilationsControlHeaderText, value);
        }
        public string CompilationsControlButtonText
        {
            get => compilationsControlButtonText;
            set => SetProperty(ref compilationsControlButtonText, value);
        }
        public string EmptyDocsListText
        {
            get => emptyDocsListText;
            set => SetProperty(ref emptyDocsListText, value);
        }
        public string SearchedDocumentsText
        {
            get => searchedDocumentsText;
            set => SetProperty(ref searchedDocumentsText, value);
        }
        public string NewSearchObjectName
        {
            get => newSearchObjectName;
            set => SetProperty(ref newSearchObjectName, value);
        }
        public bool IsShowAddSearchObjectControl
        {
            get => isShowAddSearchObjectControl;
            set => SetProperty(ref isShowAddSearchObjectControl, value);
        }

        public Command MarkFavoriteCommand { get; set; }
        public Command HideCompilationsControlCommand { get; set; }
        public Command ChangeCompilationsControlTextCommand { get; set; }
        public Command ShowAddSearchObjectControlCommand { get; set; }
        public Command HideAndSaveAddSearchObjectControlCommand { get; set; }
        public Command HideAddSearchObjectControlCommand { get; set; }
        public Command InitCommand { get; set; }
        public Command DirectRefreshCommand { get; set; }


        public SearchResultViewModel()
        {
            Title = "НАЙДЕННЫЕ ДОКУМЕНТЫ";
            Compilations = new ObservableRangeCollection<Compilation>();
            SelectedCompilations = new ObservableCollection<object>();

            InitCommand = new Command(async () => await ExecuteInitCommand());
            DirectRefreshCommand = new Command(() => ExecuteDirectRefreshCommand());
            MarkFavoriteCommand = new Command(async () => await ExecuteMarkFavoriteCommand());
            HideCompilationsControlCommand = new Command(async () => await ExecuteHideCompilationsControlCommand());
            ChangeCompilationsControlTextCommand = new Command(() => ExecuteChangeCompilationsControlTextCommand());
            ShowAddSearchObjectControlCommand = new Command(() => ExecuteShowAddSearchObjectControlCommand());
            HideAndSaveAddSearchObjectControlCommand = new Command(async () => await ExecuteHideAndSaveAddSearchObjectControlCommand());
            HideAddSearchObjectControlCommand = new Command(() => ExecuteHideAddSearchObjectControlCommand());
        }

        private async Task ExecuteInitCommand()
        {
            try
            {
                await LoadCompilations();
                // IsRefreshing is raised only when Documents is still empty, so a list that
                // already holds results is left as it is.
                if (!Documents.Any())
                {
                    IsRefreshing = true;
                }
            }
            catch (Exception)
            {
                //ignore errors
            }
        }

        private void ExecuteDirectRefreshCommand()
        {
            IsRefreshing = true;
        }

        private void ExecuteShowAddSearchObjectControlCommand()
        {
            NewSearchObjectName = string.Empty;
            IsShowAddSearchObjectControl = true;
        }

        private async Task ExecuteHideAndSaveAddSearchObjectControlCommand()
        {
            // An empty name returns without hiding the panel, so the user can keep typing.
            // SearchObject must already be assigned.
            if (string.IsNullOrEmpty(NewSearchObjectName)) return;
            SearchObject.Name = NewSearchObjectName;
            await _searchObjectRepository.AddItemAsync(SearchObject);
            IsShowAddSearchObjectControl = false;
        }

        private void ExecuteHideAddSearchObjectControlCommand()
        {
            IsShowAddSearchObjectControl = false;
        }

        private async Task ExecuteMarkFavoriteCommand()
        {
            IsBusy = true;
            try
            {
                // Fetched once and reused for every document in the loop below.
                Compilation mainCompilation = await _compilationRepository.GetMainItemAsync();

                foreach (var document in Documents)
                {
                    // Documents that are already favorites are skipped, so they are neither stored
                    // again nor linked to the main compilation here.
                    if (document.IsFavorite == false)
                    {
                        // If PublishDateShort is null the cast throws, the catch logs it, the loop
                        // stops partway and the panel is not shown.
                        Favorite f = new Favorite()
                        {
                            DocumentNumber = document.EoNumber,
                            DocumentName = document.TextTitle,
                            DocumentDate = (DateTime)document.PublishDateShort
                        };
                        await _favoriteRepository.AddItemAsync(f);
                        await LinkFavoriteWithCompilation(document, mainCompilation);
                        document.IsFavorite = true;
                    }
                }
                // Recomputed from Compilations, which LoadCompilations fills with non-main
                // compilations only. The offer is appended only when at least one exists.
                IsUserCompilationsExist = Compilations.Any();
                // For example, 20 loaded documents out of 135 found give "20/135".
                // searchedDocumentsCount is the total from the last first-page load.
                CompilationsControlHeaderText = $"Документы {Documents.Count}/{searchedDocumentsCount} добавлены в подборку \"Общее\".";
                if (IsUserCompilationsExist)
                {
                    CompilationsControlHeaderText += " Добавить документы так же в одну из персональных подборок?";
                }
                IsShowCompilationsControl = true;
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
        private async Task LinkFavoriteWithCompilation(Document document, Compilation comp)
        {
            // The favorite is looked up by EoNumber to get its stored Id. The link is added only
            // when that pair is absent, so repeated calls create no duplicate links.
            Favorite fav = await _favoriteRepository.GetItemAsync(document.EoNumber);
            if(await _favoriteCompilationRepository.GetItemByPairAsync(comp.Id, fav.Id) == null)
                await _favoriteCompilationRepository.AddItemAsync(new FavoriteCompilation() { FavoriteId = fav.Id, CompilationId = comp.Id });
            document.IsFavorite = true;
        }

        private async Task ExecuteHideCompilationsControlCommand()
        {
            if (SelectedCompilations.Any())
            {
                IsBusy = true;
                try
                {
                    // Every document on the page is linked to every selected compilation. Any
                    // failure ends the remaining links silently.
                    foreach (var comp in SelectedCompilations.Select(sc => sc as Compilation))
                    {
                        foreach (var document in Documents)
                        {
                            await LinkFavoriteWithCompilation(document, comp);
                        }
                    }
                }
                catch (Exception)
                {
                    //ignore errors
                }
                finally
                {
                    IsBusy = false;
                }
            }
            // The panel closes in all cases: with or without a selection, and after an error.
            IsShowCompilationsControl = false;
        }
        private void ExecuteChangeCompilationsControlTextCommand()
        {
            // The button caption follows the selection, with one label when compilations are
            // picked and another when nothing is.
            if (SelectedCompilations.Any())
            {
                CompilationsControlButtonText = "Добавить";
            }
            else
            {
                CompilationsControlButtonText = "Закрыть";
            }
        }

        private async Task LoadCompilations()
        {
            // Both collections are cleared first, so repeated init calls do not duplicate entries
            // or keep stale selections.
            Compilations.Clear();
            SelectedCompilations.Clear();

            var comps = await _compilationRepository.GetItemsAsync();
            if (comps.Any(cmp => cmp.IsMain == false))
            {
                // It is only ever set to true here and never reset to false.
                // ExecuteMarkFavoriteCommand recomputes it from Compilations.
                IsUserCompilationsExist = true;
                Compilations.AddRange(comps.Where(cmp => cmp.IsMain == false), NotifyCollectionChangedAction.Add);
            }
        }

        protected override async Task LoadDocuments()
        {
            // The page number and size travel inside SearchObject itself, so the same object
            // carries both the query and its paging.
            SearchObject.Index = PageNumber;
            SearchObject.PageSize = SingleLoadLimit;
            // Only the first page refreshes the total and empties the list. Later pages append. A
            // failed count is logged and the previous total is kept.
            if (PageNumber == 1)
            {
                try
                {
                    searchedDocumentsCount = await DocumentApiConnector.GetDocumentsCountAsync(SearchObject);
                }
                catch (Exception ex)
                {
                    LogService.LogError(ex);
                }
                Documents.Clear();
            }
            try
            {
                var docs = await DocumentApiConnector.GetDocumentsAsync(SearchObject);
                if (docs.Any())
                {
                    foreach (var document in docs)
                    {
                        // Each document is checked against the favorites store one await at a
                        // time, so the cost grows with page size.
                        document.IsFavorite = await FavoriteRepository.GetItemAsync(document.EoNumber) != null;
                    }
                    if (Device.RuntimePlatform == "UWP")
                        docs = docs.Reverse();
                    Documents.AddRange(docs, NotifyCollectionChangedAction.Add);
                    // Updated only when a page returns documents. An empty page leaves the
                    // previous text and sets the empty-list message instead.
                    SearchedDocumentsText = $"Найдено документов: {searchedDocumentsCount}";
                }
                else
                {
                    EmptyDocsListText = "Документы не найдены";
                }
            }
            catch (Exception ex)
            {
                EmptyDocsListText = "Ошибка подключения";
                LogService.LogError(ex);
                // Rethrown so that a failed append takes its page number back.
                throw;
            }
        }
    }
}
