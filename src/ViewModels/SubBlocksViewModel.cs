/*
 * Shows the child blocks of ParentBlock grouped by section, with an optional name filter and a
 * subscribe or unsubscribe toggle. InitCommand does its work only while BlockGroups is empty. It
 * reads the stored subscriptions to set the toggle text and icon, enables the search panel for two
 * block codes, and sets IsRefreshing. ExecuteRefreshCommand loads the blocks through the
 * connector, rebuilds BlockGroups via GetGroupsFromBlocks and always clears IsRefreshing. Changing
 * SearchText only raises IsRefreshing, and the next refresh applies the filter.
 * SubscriptionCommand adds or deletes the Subscription for ParentBlock.Code and broadcasts the
 * change through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Architect.MobileApp.Services.ApiConnectors;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services;

namespace Architect.MobileApp.ViewModels
{
    public class SubBlocksViewModel : BaseViewModel
    {
        /// <summary>
        /// Resolved from DependencyService on every access, like the repository below.
        /// </summary>
        protected SubBlockApiConnector _subBlockApiConnector => DependencyService.Get<SubBlockApiConnector>();
        SubscriptionRepository _subscriptionRepository => DependencyService.Get<SubscriptionRepository>();
        
        public Command InitCommand { get; set; }
        public Command RefreshCommand { get; set; }
        public Command SubscriptionCommand { get; set; }
        public Command TapBlockCommand { get; set; }

        public FontImageSource SubscriptionIconFontSource
        {
            get => subscriptionIconFontSource;
            set => SetProperty(ref subscriptionIconFontSource, value);
        }

        public string SubscriptionText
        {
            get => subscriptionText;
            set => SetProperty(ref subscriptionText, value);
        }

        public Block ParentBlock
        {
            get => parentBlock;
            set => SetProperty(ref parentBlock, value);
        }
        
        public bool IsShowSearchPanel
        {
            get => isShowSearchPanel;
            set => SetProperty(ref isShowSearchPanel, value);
        }
        
        public string SearchText
        {
            get => searchText;
            set
            {
                SetProperty(ref searchText, value);
                // Typing flags a refresh only after groups have loaded and while no refresh is
                // pending; the filter itself is applied in GetGroupsFromBlocks.
                if (BlockGroups.Count != 0 && !IsRefreshing)
                {
                    IsRefreshing = true;
                }
            }
        }

        public bool IsSubscribedBlock
        {
            get => isSubscribedBlock;
            set => SetProperty(ref isSubscribedBlock, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public ObservableRangeCollection<BlockGroup> BlockGroups { get; set; }

        private FontImageSource subscriptionIconFontSource = new FontImageSource();
        private string subscriptionText = string.Empty;
        private string searchText = string.Empty;
        private Block parentBlock;
        private bool isShowSearchPanel;
        private bool isSubscribedBlock;        
        private bool isRefreshing;

        private IList<Block> _blocks = new List<Block>();

        public SubBlocksViewModel()
        {
            BlockGroups = new ObservableRangeCollection<BlockGroup>();

            SubscriptionCommand = new Command(async () => await ExecuteSubscriptionCommand());
            InitCommand = new Command(async () => await ExecuteInitCommand());
            RefreshCommand = new Command(async () => await ExecuteRefreshCommand());
        }

        protected virtual async Task ExecuteInitCommand()
        {
            try
            {
                // Setup is skipped once groups are loaded, so later executions of InitCommand do
                // nothing.
                if (BlockGroups.Count == 0)
                {
                    IList<Subscription> subscriptions = await _subscriptionRepository.GetItemsAsync();
                    // ParentBlock must be set before this runs; a null ParentBlock throws here or
                    // at the code check below, and the catch only logs it, leaving setup
                    // incomplete.
                    IsSubscribedBlock = subscriptions.Any(sb => sb.BlockCode == ParentBlock.Code);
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

                    // The search panel is enabled only for these two block codes.
                    if (ParentBlock.Code == "federal_authorities" || ParentBlock.Code == "subjects")
                    {
                        IsShowSearchPanel = true;
                    }

                    IsRefreshing = true;
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        protected virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                // If the first request returns an empty list, it is retried once. If the list is
                // still empty, ReplaceRange receives no groups and BlockGroups becomes empty.
                _blocks = await _subBlockApiConnector.RefeshAndGetItemsAsync(ParentBlock.Code);

                if (_blocks.Count == 0)
                {
                    _blocks = await _subBlockApiConnector.RefeshAndGetItemsAsync(ParentBlock.Code);
                }

                List<BlockGroup> groups = GetGroupsFromBlocks(_blocks);

                BlockGroups.ReplaceRange(groups);
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                // Runs in finally so a failed load does not leave IsRefreshing true.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Filters blocks by case-insensitive substring of ShortName. Distinct sections go into
        /// groups by descending section Weight, each with its blocks ordered by descending Weight.
        /// Blocks without a section form a final group of weight 0. The input is checked for
        /// emptiness before filtering, so a search with no matches still returns one untitled,
        /// empty group.
        /// </summary>
        private List<BlockGroup> GetGroupsFromBlocks(IList<Block> blocks)
        {
            List<BlockGroup> groups = new List<BlockGroup>();

            if (blocks.Any())
            {
                List<Section> sections = new List<Section>();

                if (!string.IsNullOrEmpty(SearchText))
                {
                    blocks = blocks.Where(blk => blk.ShortName.ToUpperInvariant().Contains(SearchText.ToUpperInvariant())).ToList();
                }

                foreach (Block blk in blocks)
                {
                    // Sections are deduplicated by Id, not by reference, and the first instance
                    // seen is kept.
                    if (blk.Section != null && sections.All(sec => sec.Id != blk.Section.Id))
                    {
                        sections.Add(blk.Section);
                    }
                }

                if (sections.Any())
                {
                    // Example: A in section X with weight 5, B with no section and C in section Y
                    // with weight 9 give groups Y with C, then X with A, then the fixed-name group
                    // holding B.
                    foreach (Section sec in sections.OrderByDescending(sec => sec.Weight))
                    {
                        List<Block> groupedBlocks = blocks.Where(blk => blk.Section != null && blk.Section.Id == sec.Id).OrderByDescending(blk => blk.Weight).ToList();
                        groups.Add(new BlockGroup(sec.Name, sec.Weight, groupedBlocks));
                    }

                    // The section-less group is added only when sections exist; otherwise such
                    // blocks fall into the single untitled group.
                    if (blocks.Any(blk => blk.Section == null))
                    {
                        List<Block> ungroupedBlocks = blocks.Where(blk => blk.Section == null).OrderByDescending(blk => blk.Weight).ToList();
                        groups.Add(new BlockGroup("Остальные", 0, ungroupedBlocks));
                    }
                }
                else
                {
                    // Without any sections, the filtered blocks keep their incoming order in one
                    // group with an empty title and weight 1.
                    groups.Add(new BlockGroup(string.Empty, 1, blocks));
                }
            }

            return groups;
        }

        private async Task ExecuteSubscriptionCommand()
        {
            // IsBusy makes a second tap return at once instead of starting an overlapping add or
            // delete.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                if (IsSubscribedBlock)
                {
                    IList<Subscription> subscriptions = await _subscriptionRepository.GetItemsAsync();
                    // Single throws if zero or several subscriptions match the code. The catch
                    // below then logs the error and the UI state stays unchanged.
                    Subscription subscription = subscriptions.Single(sb => sb.BlockCode == ParentBlock.Code);
                    // The local state and icon change only after the deletion completes; if it
                    // throws, they stay as they were.
                    await SubscriptionService.DeleteSubscription(subscription, _subscriptionRepository);
                    IsSubscribedBlock = false;
                    SubscriptionText = "Подписаться";
                    SetNewSubscribeIconSource(IconsHelper.NoneNotificationIcon);
                    // Other MessagingCenter subscribers receive the affected Subscription as the
                    // message argument.
                    MessagingCenter.Send(Application.Current, "DeleteSubscription", subscription);
                }
                else
                {
                    Subscription subscription = new Subscription()
                    {
                        BlockCode = ParentBlock.Code,
                        Name = ParentBlock.Name
                    };

                    // As with deletion, the toggle state and icon are updated only after the
                    // repository call succeeds.
                    await _subscriptionRepository.AddItemAsync(subscription);
                    IsSubscribedBlock = true;
                    SubscriptionText = "Отписаться";
                    SetNewSubscribeIconSource(IconsHelper.NotificationIcon);
                    MessagingCenter.Send(Application.Current, "AddSubscription", subscription);
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }

            // Every exception is caught above, so this line is still reached after a failure.
            IsBusy = false;
        }

        /// <summary>
        /// Font family, color and size are read from application resources as OnPlatform values and
        /// converted to the current platform's value; the glyph characters become the image text. A
        /// missing resource key throws.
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
