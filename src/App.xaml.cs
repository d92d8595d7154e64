using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.Views;
using SQLite;
using System;
using System.IO;
using Xamarin.Forms;

namespace Architect.MobileApp
{
    public partial class App : Application
    {
        /// <summary>
        /// Хост бэка АС
        /// </summary>
        public const string BackendUrl = "http://backend.example";

        /// <summary>
        /// Таймаут, используемый по умолчанию для запросов к API
        /// </summary>
        public const int ApiTimeout = 30;

        public const string DatabaseFilename = "publication.db3";

        /// <summary>
        /// Create makes the file on first launch; SharedCache lets several connections in the
        /// process share one cache.
        /// </summary>
        public const SQLiteOpenFlags DatabaseFlags =
            SQLiteOpenFlags.ReadWrite |
            SQLiteOpenFlags.Create |
            SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// The database file lives in the app's local data folder; the path is worked out anew on
        /// each access.
        /// </summary>
        public static string DatabasePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), DatabaseFilename);

        /// <summary>
        /// Plain static field shared across the app.
        /// </summary>
        public static int FreshSubscriptionsCount;

        /// <summary>
        /// Признак того, что была ошибка при инициализации клиента уведомлений
        /// </summary>
        public static bool NotificationChannelErrorOccurred { get; set; }

        /// <summary>
        /// Признак того, что надо открыть страницу подписки сразу после запуска приложения.
        /// Партон: был запуск приложений из PUSH-уведомления о подписке
        /// </summary>
        public static bool OpenSubscriptionTab { get; set; }

        public App()
        {
            // Flags must be set before InitializeComponent and before any page is built, otherwise
            // Expander and the experimental Shell features are not enabled.
            Device.SetFlags(new[] { "Expander_Experimental", "Shell_UWP_Experimental" });

            // The light theme is forced regardless of the device's system theme.
            Current.UserAppTheme = OSAppTheme.Light;
            InitializeComponent();
            //загружаем сервисы и репозитории
            DependencyService.Register<DataBaseService>();
            DependencyService.Register<DialogService>();
            // Registered as a single shared instance, so every
            // DependencyService.Get<BadgeService>() returns this same object and any badge state
            // it holds is common to the whole app.
            DependencyService.RegisterSingleton<BadgeService>(new BadgeService());
            DependencyService.Register<SubscriptionRepository>();
            DependencyService.Register<FavoriteRepository>();
            DependencyService.Register<CompilationRepository>();
            DependencyService.Register<FavoriteCompilationRepository>();
            DependencyService.Register<SearchObjectRepository>();
            DependencyService.Register<SubscriptionDocumentsRepository>();
            DependencyService.Register<DocumentApiConnector>();
            DependencyService.Register<BlockApiConnector>();
            DependencyService.Register<BlocksStatisticsApiConnector>();
            DependencyService.Register<SubBlockApiConnector>();
            DependencyService.Register<CategoriesApiConnector>();
            DependencyService.Register<DocumentTypeApiConnector>();
            DependencyService.Register<AuthorityApiConnector>();
            //загружаем страницы для роутинга
            Routing.RegisterRoute("favdocs", typeof(FavoritesPage));
            Routing.RegisterRoute("document", typeof(DocumentPage));
            Routing.RegisterRoute("subblocks", typeof(SubBlocksPage));
            Routing.RegisterRoute("block", typeof(BlockPage));
            Routing.RegisterRoute("categories", typeof(CategoriesPage));
            Routing.RegisterRoute("documenttext", typeof(DocumentTextPage));
            Routing.RegisterRoute("searchresult", typeof(SearchResultPage));
            Routing.RegisterRoute("searchobjects", typeof(SearchObjectsPage));
            Routing.RegisterRoute("fullimage", typeof(FullImagePage));
            // The splash screen is the first page shown; services and routes above are already
            // registered by the time it loads.
            MainPage = new SplashScreen();
        }

        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        protected override void OnResume()
        {
        }
    }
}
