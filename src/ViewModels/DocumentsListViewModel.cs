using Architect.MobileApp.Models;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Architect.MobileApp.ViewModels
{
    /// <summary>
    /// Base class for paged document lists. Subclasses implement LoadDocuments and read PageNumber
    /// and SingleLoadLimit to decide which page to request and how to merge it into Documents.
    /// </summary>
    public abstract class DocumentsListViewModel : BaseViewModel
    {
        /// <summary>
        /// Лимит загрузки объектов
        /// </summary>
        public readonly int SingleLoadLimit = 30;

        private int pageNumber = 1;
        /// <summary>
        /// Номер страницы загрузки
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
            set
            {
                SetProperty(ref pageNumber, value);
            }
        }

        /// <summary>
        /// Количество найденных по запросу записей
        /// </summary>
        protected int searchedDocumentsCount;

        private bool isRefreshing = false;
        /// <summary>
        /// Состояние выполнения обновления результатов
        /// </summary>
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                SetProperty(ref isRefreshing, value);
            }
        }

        private bool isAppend = false;
        /// <summary>
        /// Состояние выполнения догрузки результатов
        /// </summary>
        public bool IsAppend
        {
            get { return isAppend; }
            set
            {
                SetProperty(ref isAppend, value);
            }
        }

        /// <summary>
        /// Список найденных документов
        /// </summary>
        public ObservableRangeCollection<Document> Documents { get; set; }

        /// <summary>
        /// Команда догрузки результатов
        /// </summary>
        public Command AppendDocumentsCommand { get; set; }

        /// <summary>
        /// Команда обновления результатов
        /// </summary>
        public Command RefreshDocumentsCommand { get; set; }

        /// <summary>
        /// Команда проверки документов на наличие в избранном
        /// </summary>
        public Command CheckFavoritesCommand { get; set; }

        public DocumentsListViewModel()
        {
            Documents = new ObservableRangeCollection<Document>();
            AppendDocumentsCommand = new Command(async () => await ExecuteAppendDocumentsCommand());
            RefreshDocumentsCommand = new Command(async () => await ExecuteRefreshDocumentsCommand());
            CheckFavoritesCommand = new Command(async () => await ExecuteCheckFavoritesCommand());

            // When a DocumentViewModel sends "Favorite", the marks are recomputed across the whole
            // loaded list. There is no matching unsubscribe here.
            MessagingCenter.Subscribe<DocumentViewModel>(this, "Favorite", sender =>
            {
                CheckFavoritesCommand.Execute(null);
            });
        }
        
        /// <summary>
        /// Абстрактный метод загрузки документов
        /// </summary>
        protected abstract Task LoadDocuments();



        /// <summary>
        /// Метод подключения к репозиторию избранного
        /// </summary>
        protected FavoriteRepository FavoriteRepository => DependencyService.Get<FavoriteRepository>();

        /// <summary>
        /// Метод подключения к коннекторe для загрузки документов
        /// </summary>
        protected DocumentApiConnector DocumentApiConnector => DependencyService.Get<DocumentApiConnector>();



        /// <summary>
        /// Метод/команда догрузки результатов
        /// </summary>
        private async Task ExecuteAppendDocumentsCommand()
        {
            // A second append is ignored while an append or refresh is still running, so the page
            // number cannot advance twice for a single load.
            if (IsAppend || IsRefreshing)
                return;
            IsAppend = true;
            try
            {
                // The page counter moves forward before loading; a failed load (LoadDocuments logs
                // it) takes it back, so the next append requests the same page again.
                PageNumber++;
                await LoadDocuments();
            }
            catch (Exception)
            {
                PageNumber--;
            }
            finally
            {
                IsAppend = false;
            }
        }

        /// <summary>
        /// Метод/команда проверки документов на наличие в избранном
        /// </summary>
        private async Task ExecuteCheckFavoritesCommand()
        {
            IList<Favorite> favorites = await FavoriteRepository.GetItemsAsync();

            Documents.ForEach((doc) =>
            {
                // A document counts as a favorite when any stored favorite has a DocumentNumber
                // equal to the document's EoNumber. An empty repository clears every mark.
                doc.IsFavorite = favorites.Any(fv => fv.DocumentNumber == doc.EoNumber);
            });
        }

        /// <summary>
        /// Метод/команда обновления результатов
        /// </summary>
        private async Task ExecuteRefreshDocumentsCommand()
        {
            try
            {
                // A refresh always restarts from the first page. There is no busy guard here, so
                // it can overlap a running append.
                PageNumber = 1;
                await LoadDocuments();
            }
            catch (Exception e)
            { }
            finally
            {
                // IsRefreshing is never set to true in this class. It is only cleared here, after
                // the load ends or fails.
                IsRefreshing = false;
            }
        }
    }
}
