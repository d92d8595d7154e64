/*
 * Shows the list of saved searches and lets the user delete one after confirming. The list loads
 * from SearchObjectRepository only while it is empty, so repeated load commands leave existing
 * rows alone. Both commands share the IsBusy guard, so a load and a delete never run at the same
 * time, and a blocked request is dropped without notice.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class SearchObjectsViewModel : BaseViewModel
    {
        private SearchObjectRepository _searchObjectRepository;

        private SearchObject _selectedSearchObject;
        public SearchObject SelectedSearchObject
        {
            get { return _selectedSearchObject; }
            set { SetProperty(ref _selectedSearchObject, value); }
        }

        public ObservableRangeCollection<SearchObject> SearchObjects { get; set; }

        public Command RemoveSearchObjectCommand { get; set; }
        public Command LoadSearchObjectsCommand { get; set; }

        public SearchObjectsViewModel()
        {
            Title = "СПИСОК ПОИСКОВ";

            // The repository is resolved once here and reused, unlike the per-access lookups in
            // HomeViewModel.
            _searchObjectRepository = DependencyService.Get<SearchObjectRepository>();

            SearchObjects = new ObservableRangeCollection<SearchObject>();            

            LoadSearchObjectsCommand = new Command(async () => await ExecuteLoadSearchObjectsCommand());
            RemoveSearchObjectCommand = new Command<SearchObject>(async (SearchObject searchObject) => await ExecuteRemoveSearchObjectCommand(searchObject));
        }

        private async Task ExecuteRemoveSearchObjectCommand(SearchObject searchObject)
        {
            // The confirmation dialog appears before the busy check. If the user confirms while
            // another operation is running, the delete is dropped without notice.
            var result = await DialogService.ShowDialog(
                "Удаление поиска",
                "Вы действительно хотите удалить поиск?",
                "Да",
                "Нет");

            if (result)
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;

                try
                {
                    // The row leaves the list only after the repository delete succeeds; errors
                    // are logged and the row stays.
                    await _searchObjectRepository.DeleteItemAsync(searchObject.Id);
                    SearchObjects.Remove(searchObject);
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
        }

        private async Task ExecuteLoadSearchObjectsCommand()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The load runs only when the list is empty. Once it has rows, this command does
                // nothing until a delete empties the list.
                if (SearchObjects.Count == 0)
                {
                    await LoadSearchObjects();
                }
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
        /// Clears the list before adding, so the result contains only what the repository returned.
        /// </summary>
        private async Task LoadSearchObjects()
        {
            var items = await _searchObjectRepository.GetItemsAsync();

            SearchObjects.Clear();            
            SearchObjects.AddRange(items, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }
    }
}
