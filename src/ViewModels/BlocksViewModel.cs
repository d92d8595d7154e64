/*
 * Loads the block list for the publication sections screen and tracks refresh state. InitCommand
 * and DirectRefrehCommand only set IsRefreshing to true. RefreshCommand fetches blocks through the
 * block connector. If the first result is empty, it makes a second, refreshing call and then
 * writes the result into Blocks. Exceptions are logged and not rethrown.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Helpers;

using System;
using System.Threading.Tasks;

using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class BlocksViewModel : BaseViewModel
    {
        #region Commands
        public Command InitCommand { get; set; }
        public Command DirectRefrehCommand { get; set; }
        public Command RefreshCommand { get; set; }
        #endregion

        #region helper services
        /// <summary>
        /// Looked up from DependencyService each time it is read.
        /// </summary>
        protected BlockApiConnector _blockApiConnector => DependencyService.Get<BlockApiConnector>();
        #endregion

        #region Models
        public ObservableRangeCollection<Block> Blocks { get; set; }

        bool isRefreshing = false;
        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
        #endregion

        public BlocksViewModel()
        {
            Title = "РАЗДЕЛЫ ОФИЦИАЛЬНОГО ОПУБЛИКОВАНИЯ";
            Blocks = new ObservableRangeCollection<Block>();
            InitCommand = new Command(async () => await ExecuteInitCommand());
            DirectRefrehCommand = new Command(() => ExecuteDirectRefrehCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
        }

        /// <summary>
        /// Flags a refresh only while nothing has been loaded, so running it again after blocks
        /// arrive leaves IsRefreshing unchanged.
        /// </summary>
        protected virtual async Task ExecuteInitCommand()
        {
            if (Blocks.Count == 0)
            {
                IsRefreshing = true;
            }
        }

        void ExecuteDirectRefrehCommand()
        {
            IsRefreshing = true;
        }

        protected virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                var items = await _blockApiConnector.GetItemsAsync();
                // An empty first result leads to one call to RefeshAndGetItemsAsync, and that
                // result is used even if it is also empty.
                if (items.Count == 0)
                {
                    items = await _blockApiConnector.RefeshAndGetItemsAsync();
                }

                // ReplaceRange swaps the whole contents, so previous blocks are dropped rather
                // than merged.
                Blocks.ReplaceRange(items);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                // Runs in finally, so the flag returns to false after both success and a logged
                // exception.
                IsRefreshing = false;
            }
        }
    }
}
