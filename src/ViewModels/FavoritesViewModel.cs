/*
 * Lists the favourites linked to one compilation. The load command reads the link rows for
 * CompilationId, fetches each Favorite by its FavoriteId one at a time, and adds them all to
 * Favorites in a single range. IsBusy is raised while this runs.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class FavoritesViewModel : BaseViewModel
    {
        private FavoriteCompilationRepository _favoriteCompilationRepository => DependencyService.Get<FavoriteCompilationRepository>();
        private FavoriteRepository _favoriteRepository => DependencyService.Get<FavoriteRepository>();

        private int _compilationId;
        public int CompilationId 
        { 
            get => _compilationId; 
            set => SetProperty(ref _compilationId, value); 
        }

        private bool isRefreshing;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public ObservableRangeCollection<Favorite> Favorites { get; set; }

        public Command LoadFavoritesCommand { get; set; }

        private async Task ExecuteLoadFavoritesCommand()
        {
            IsBusy = true;
            Favorites.Clear();

            // Results are gathered in a local list first, so the view gets one range notification
            // instead of one per favourite.
            List<Favorite> favorites = new List<Favorite>();
            var favoriteCompilations = await _favoriteCompilationRepository.GetItemsByCompilationAsync(CompilationId);
            foreach (var favoriteCompilation in favoriteCompilations)
            {
                Favorite favorite = await _favoriteRepository.GetItemAsync(favoriteCompilation.FavoriteId);
                favorites.Add(favorite);
            }

            Favorites.AddRange(favorites, NotifyCollectionChangedAction.Add);
            IsBusy = false;
        }

        public FavoritesViewModel()
        {
            Favorites = new ObservableRangeCollection<Favorite>();
            LoadFavoritesCommand = new Command(async () => await ExecuteLoadFavoritesCommand());
        }
    }
}
