/*
 * Lists the categories of one block and toggles a subscription to the whole block. InitCommand
 * runs only when no other command is busy and Categories is empty. It reads the stored
 * subscriptions, sets the button text and icon, and then loads the categories from the API after a
 * leading «Все документы» entry with an empty code. A subscription counts as whole-block when its
 * CategoryCode is null or empty. SubscriptionCommand adds or deletes that record and announces the
 * change through MessagingCenter.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services.Repositories;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    /// <summary>
    /// Vue-модель для структуры
    /// </summary>
    public class CategoriesViewModel : BaseViewModel
    {
        /// <summary>
        /// Both dependencies are resolved through DependencyService on every access.
        /// </summary>
        private CategoriesApiConnector _categoriesApiConnector => DependencyService.Get<CategoriesApiConnector>();
        private SubscriptionRepository _subscriptionRepository => DependencyService.Get<SubscriptionRepository>();

        #region Fields

        private Block parentBlock;

        private bool isSubscribedBlock;
        private string subscriptionText = string.Empty;
        private FontImageSource subscriptionIconFontSource = new FontImageSource();
        #endregion

        #region Properties

        public ObservableRangeCollection<Category> Categories { get; set; }

        public Command InitCommand { get; set; }
        public Command SubscriptionCommand { get; set; }

        /// <summary>
        /// Both commands read ParentBlock.Code. If ParentBlock is null they throw, and the
        /// exception is only logged.
        /// </summary>
        public Block ParentBlock { get => parentBlock; set => SetProperty(ref parentBlock, value); }

        public bool IsSubscribedBlock { get => isSubscribedBlock; set => SetProperty(ref isSubscribedBlock, value); }
        public string SubscriptionText { get => subscriptionText; set => SetProperty(ref subscriptionText, value); }
        public FontImageSource SubscriptionIconFontSource { get => subscriptionIconFontSource; set => SetProperty(ref subscriptionIconFontSource, value); }
        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public CategoriesViewModel()
        {
            Categories = new ObservableRangeCollection<Category>();
            InitCommand = new Command(async () => await ExecuteInitCommand());
            SubscriptionCommand = new Command(async () => await ExecuteSubscriptionCommand());
        }

        #region COMMANDS
        /// <summary>
        /// Команда для инициализации при входе на страницу
        /// </summary>
        private async Task ExecuteInitCommand()
        {
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                if (Categories.Count == 0) //#Проверка, чтобы запрос выполнился лишь один раз до выхода из страницы
                {
                    var subscriptions = await _subscriptionRepository.GetItemsAsync();
                    // Only the whole block's subscription counts: its category code is empty, as for
                    // "Все документы".
                    IsSubscribedBlock = subscriptions.Any(sb => sb.BlockCode == ParentBlock.Code && string.IsNullOrEmpty(sb.CategoryCode));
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

                    Categories.Clear();
                    // If this call throws, Categories is still empty, so the next InitCommand
                    // repeats the whole load, including the subscription check.
                    var categoriesList = await _categoriesApiConnector.GetItemsAsync(ParentBlock.Code);
                    // The empty Code matches the IsNullOrEmpty test used for whole-block
                    // subscriptions.
                    Categories.Add(new Category() { Code = string.Empty, Name = "Все документы" });
                    Categories.AddRange(categoriesList);
                }
            }
            catch (Exception ex) { LogService.LogError(ex); }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Команда для подписки/отписки документов по категории
        /// </summary>
        private async Task ExecuteSubscriptionCommand()
        {
            // IsBusy is shared with InitCommand, so a toggle is ignored while the categories are
            // loading.
            if (IsBusy) return;

            IsBusy = true;
            try
            {
                if (IsSubscribedBlock)
                {
                    var subscriptions = await _subscriptionRepository.GetItemsAsync();
                    // The whole block's subscription; a category subscription of the block stays.
                    // Single throws when there is no such subscription or more than one. The
                    // exception is logged and the state does not change.
                    var subscription = subscriptions.Single(sb => sb.BlockCode == ParentBlock.Code && string.IsNullOrEmpty(sb.CategoryCode));
                    await SubscriptionService.DeleteSubscription(subscription, _subscriptionRepository);
                    IsSubscribedBlock = false;
                    SubscriptionText = "Подписаться";
                    SetNewSubscribeIconSource(IconsHelper.NoneNotificationIcon);
                    // The message names and payload type are the same ones the block page sends.
                    MessagingCenter.Send(Application.Current, "DeleteSubscription", subscription);
                }
                else
                {
                    // CategoryCode is left unset here. The block-level lookups find this record
                    // only while that field is null or empty. The name is taken from Title at the
                    // moment of subscribing.
                    var subscription = new Subscription() { BlockCode = ParentBlock.Code, Name = Title };
                    await _subscriptionRepository.AddItemAsync(subscription);
                    IsSubscribedBlock = true;
                    SubscriptionText = "Отписаться";
                    SetNewSubscribeIconSource(IconsHelper.NotificationIcon);
                    MessagingCenter.Send(Application.Current, "AddSubscription", subscription);
                }
            }
            catch (Exception ex) { LogService.LogError(ex); }
            // This line runs after any exception too.
            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Builds a new icon from application resources. A missing resource key makes the lookup
        /// throw.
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
