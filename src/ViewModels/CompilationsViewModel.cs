/*
 * Manages compilations, which hold favourites through link records in
 * FavoriteCompilationRepository. LoadCompilationsCommand rebuilds the list and sets each
 * FavoritesCount from a count of links. Creation uses a name panel: ShowNewCompilationCommand
 * opens it, and SaveNewCompilationCommand stores the compilation, appends it and closes the panel.
 * Removal uses a second panel: ShowRemoveCompilationControlCommand stores the target in
 * selectedCompilation, and HideRemoveCompilationControlCommand deletes it in the chosen mode,
 * reloads and closes. The async commands share IsBusy and drop calls made while it is set.
 * Exceptions inside them are caught and not reported.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    /// <summary>
    /// Vue-модель для подборок
    /// </summary>
    public class CompilationsViewModel : BaseViewModel
    {
        #region FIELDS

        private CompilationRepository _compilationRepository => DependencyService.Get<CompilationRepository>();
        private FavoriteCompilationRepository _favoriteCompilationRepository => DependencyService.Get<FavoriteCompilationRepository>();
        private FavoriteRepository _favoriteRepository => DependencyService.Get<FavoriteRepository>();

        private bool isShowNewCompilationControl;
        private bool isShowRemoveCompilationControl;

        private string newCompilationName = string.Empty;
        /// <summary>
        /// Written by ShowRemoveCompilationControlCommand and read by
        /// HideRemoveCompilationControlCommand. It is not cleared after a removal.
        /// </summary>
        private Compilation selectedCompilation;
        #endregion

        #region PROPERTIES

        public ObservableRangeCollection<Compilation> Compilations { get; set; }

        public Command LoadCompilationsCommand { get; set; }
        public Command ShowNewCompilationCommand { get; set; }
        public Command SaveNewCompilationCommand { get; set; }
        public Command CancelNewCompilationCommand { get; set; }
        public bool IsShowNewCompilationControl { get => isShowNewCompilationControl; set => SetProperty(ref isShowNewCompilationControl, value); }
        public string NewCompilationName { get => newCompilationName; set => SetProperty(ref newCompilationName, value); }

        public Command HideRemoveCompilationControlCommand { get; set; }
        public Command<Compilation> ShowRemoveCompilationControlCommand { get; set; }
        public bool IsShowRemoveCompilationControl { get => isShowRemoveCompilationControl; set => SetProperty(ref isShowRemoveCompilationControl, value); }
        #endregion
        public CompilationsViewModel()
        {
            Title = "ПОДБОРКИ";
            Compilations = new ObservableRangeCollection<Compilation>();
            LoadCompilationsCommand = new Command(async () => await ExecuteLoadCompilationsCommand());
            ShowNewCompilationCommand = new Command(() => ExecuteShowNewCompilationCommand());
            SaveNewCompilationCommand = new Command(async () => await ExecuteSaveNewCompilationCommand());
            CancelNewCompilationCommand = new Command(() => ExecuteCancelNewCompilationCommand());
            // This is built as Command<string> although the property is typed Command. The command
            // parameter chooses the removal mode.
            HideRemoveCompilationControlCommand = new Command<string>(async (type) => await ExecuteHideRemoveCompilationControlCommand(type));
            ShowRemoveCompilationControlCommand = new Command<Compilation>(async (compilation) => await ExecuteShowRemoveCompilationControlCommand(compilation));
        }

        #region COMMANDS
        /// <summary>
        /// Команда для отработки показа формы для ввода имени новой подборки
        /// </summary>
        private void ExecuteShowNewCompilationCommand()
        {
            IsShowNewCompilationControl = true;
            // Clears the previous input so the panel opens empty.
            NewCompilationName = string.Empty;
        }

        /// <summary>
        /// Команда для отработки скрытия формы удаления подборки
        /// </summary>
        private async Task ExecuteHideRemoveCompilationControlCommand(string type)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // "all" deletes this compilation's links, the same favourites' links in every
                // other compilation and the favourites themselves. "onlyuser" deletes only this
                // compilation's links and keeps the favourites. Both modes then delete the
                // compilation. Any other parameter deletes nothing, but the list is still reloaded
                // and the panel closed. A null selectedCompilation throws here, and the exception
                // is swallowed.
                if (type == "all" || type == "onlyuser")
                {
                    var favoritesCompilations = await _favoriteCompilationRepository.GetItemsByCompilationAsync(selectedCompilation.Id);
                    foreach (var fvCom in favoritesCompilations)
                    {
                        await _favoriteCompilationRepository.DeleteItemAsync(fvCom.Id);
                        // Suppose compilation A links F1 and F2, and F1 is also in B. With "all",
                        // the links A–F1 and B–F1 go, then F1, then A–F2 and F2, then A. With
                        // "onlyuser", only A–F1, A–F2 and A are deleted, and B–F1 stays.
                        if (type == "all")
                        {
                            //Удалим из других подборок эти записи
                            var compilations = await _compilationRepository.GetOtherItemsAsync(selectedCompilation.Id);
                            // GetOtherItemsAsync is queried again for each favourite of the
                            // compilation.
                            foreach (var com in compilations)
                            {
                                var favCom = await _favoriteCompilationRepository.GetItemByPairAsync(com.Id, fvCom.FavoriteId);
                                if (favCom != null)
                                    await _favoriteCompilationRepository.DeleteItemAsync(favCom.Id);
                            }

                            //Удалим из избранного
                            await _favoriteRepository.DeleteItemAsync(fvCom.FavoriteId);
                        }
                    }

                    // Links are removed before the compilation. If a step throws, the finished
                    // steps stay and the rest are skipped, and the reload below shows what
                    // remains.
                    await _compilationRepository.DeleteItemAsync(selectedCompilation.Id);
                }
            }
            catch (Exception) { }
            finally { IsBusy = false; }

            // This runs after finally has cleared IsBusy; otherwise the load would return at its
            // own IsBusy check. Execute returns at the load's first await, so the panel hides
            // without waiting for the list.
            LoadCompilationsCommand.Execute(null);
            IsShowRemoveCompilationControl = false;
        }

        /// <summary>
        /// Команда для отработки показа формы удаления подборки
        /// </summary>
        private async Task ExecuteShowRemoveCompilationControlCommand(Compilation compilation)
        {
            // Only stores the target and opens the panel. Nothing is deleted until
            // HideRemoveCompilationControlCommand runs.
            selectedCompilation = compilation;
            IsShowRemoveCompilationControl = true;
        }

        /// <summary>
        /// Команда для отработки кнопки "Добавить" новую подборку
        /// </summary>
        private async Task ExecuteSaveNewCompilationCommand()
        {
            if (IsBusy)
                return;
            // An empty name returns before IsBusy is set and leaves the panel open. A name made
            // only of spaces is accepted.
            if (string.IsNullOrEmpty(NewCompilationName))
                return;

            IsBusy = true;
            try
            {
                var newCompilation = new Compilation() { IsMain = false, FavoritesCount = 0, Name = NewCompilationName };
                await _compilationRepository.AddItemAsync(newCompilation);
                // The item is appended locally instead of reloading the list, with a count of 0
                // because it has no links yet.
                Compilations.Add(newCompilation);
            }
            catch (Exception) { }
            finally { IsBusy = false; }

            // This runs after finally, so the panel also closes when AddItemAsync threw and
            // nothing was added. The panel stays open only when the method returned early.
            IsShowNewCompilationControl = false;
        }

        /// <summary>
        /// Команда для отработки кнопки "Отмена" в форме ввода имени новой подборки
        /// </summary>
        private void ExecuteCancelNewCompilationCommand()
        {
            IsShowNewCompilationControl = false;
        }

        /// <summary>
        /// Команда для отработки загрузки подборок
        /// </summary>
        private async Task ExecuteLoadCompilationsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The list is cleared before the query, so it is empty while loading and stays
                // empty if the query throws.
                Compilations.Clear();
                var items = await _compilationRepository.GetItemsAsync();
                foreach (var item in items)
                {
                    // One count query per compilation, and the result replaces FavoritesCount with
                    // the number of link records.
                    item.FavoritesCount = await _favoriteCompilationRepository.GetItemsCountByCompilationAsync(item.Id);
                }
                Compilations.AddRange(items);
            }
            catch (Exception) { }
            finally { IsBusy = false; }
        }
        #endregion
    }
}
