// Stands in for the phone platform (Forms.Init and a platform head): the phone the app runs on.
// It does what Forms.Init and the app's Android (or UWP) head do — platform services, the
// platform's DependencyService registrations, starting the app and showing its pages — and what
// the system shows the user: dialogs, toasts, share sheets, launched addresses. Pages, the user's
// taps and the push receiver are in Phone.Screen.cs and Phone.User.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Architect.MobileApp;
using Architect.MobileApp.Services;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhonePlatform
{
    /// <summary>
    /// A phone running the app. Xamarin.Forms keeps its state in statics, so one phone runs at a
    /// time in a process; a new phone, and each <see cref="StartApp"/>, stands for a new process of
    /// the app. Everything that touches the app's pages runs on <see cref="MainThread"/>: the
    /// helpers here do so themselves; other UI code goes through <see cref="Run(Func{Task})"/>.
    /// </summary>
    public sealed partial class Phone : IDisposable
    {
        /// <summary>
        /// Creates the phone: its main thread, Device.PlatformServices and the idiom, as
        /// Forms.Init does. With a <paramref name="dataFolder"/>, the phone's local data folder
        /// (where the app keeps its database and preferences) is that folder: XDG_DATA_HOME is set
        /// for the whole process.
        /// </summary>
        public Phone(string dataFolder = null)
        {
            if (dataFolder != null)
            {
                Directory.CreateDirectory(dataFolder);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            }
            MainThread = new MainThread(ShowCrash);
            Device.PlatformServices = new PlatformServices(this);
            Device.SetIdiom(TargetIdiom.Phone);
            ResetProcessState();
            ToastExtensions.ToastShown += OnToastShown;
            Share.Requested += OnShareRequested;
            Launcher.Opened += OnLauncherOpened;
        }

        /// <summary>
        /// The phone's UI thread.
        /// </summary>
        public MainThread MainThread { get; }

        /// <summary>
        /// Device.RuntimePlatform: "Android" unless set; "UWP" runs the app's desktop branches (and
        /// <see cref="StartApp"/> then configures the log file, as the UWP head does). Set it before
        /// starting the app.
        /// </summary>
        public string RuntimePlatform { get; set; } = Device.Android;

        /// <summary>
        /// Device.Idiom: Phone unless set.
        /// </summary>
        public TargetIdiom Idiom
        {
            get => Device.Idiom;
            set => Device.SetIdiom(value);
        }

        /// <summary>
        /// Whether the OS lets the app show notifications (ILocalNotificationsService); true unless
        /// set.
        /// </summary>
        public bool NotificationsAllowed { get; set; } = true;

        /// <summary>
        /// The push topics this device is subscribed to (IPushTopicService), by
        /// Subscription.TopicName.
        /// </summary>
        public ISet<string> SubscribedTopics { get; } = new HashSet<string>();

        /// <summary>
        /// How many times the app opened the OS settings app (IAppSettingsHelper).
        /// </summary>
        public int SettingsOpenedCount { get; private set; }

        /// <summary>
        /// Answers for the next dialogs, used in order: for an alert, true or the accept button's
        /// text accepts and anything else cancels; for an action sheet, the text of the button to
        /// pick. With no answer queued, a dialog is cancelled.
        /// </summary>
        public Queue<object> Answers { get; } = new Queue<object>();

        /// <summary>
        /// Every alert and action sheet shown, in order.
        /// </summary>
        public List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>
        /// Every toast shown, in order.
        /// </summary>
        public List<string> Toasts { get; } = new List<string>();

        /// <summary>
        /// Every share sheet opened, in order.
        /// </summary>
        public List<ShareTextRequest> Shares { get; } = new List<ShareTextRequest>();

        /// <summary>
        /// Every address opened in another app (Launcher, Device.OpenUri), in order.
        /// </summary>
        public List<Uri> Launches { get; } = new List<Uri>();

        /// <summary>
        /// Exceptions that escaped the app's code on the main thread (on a phone, crashes).
        /// </summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        /// <summary>
        /// The running app, once started.
        /// </summary>
        public App App { get; private set; }

        /// <summary>
        /// Starts the app as its platform head does on a fresh process: resets what Xamarin.Forms
        /// keeps per process, registers the platform's services, creates App, sends it OnStart and
        /// shows its main page (the splash screen, which goes on to the Shell by itself). Completes
        /// once App is created; wait for a page with <see cref="WaitForScreen{T}"/>.
        /// </summary>
        public Task<App> StartApp()
        {
            return MainThread.Run(() =>
            {
                if (App != null)
                {
                    App.PropertyChanged -= OnAppPropertyChanged;
                }
                MainThread.ClearTimers();
                ResetProcessState();

                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
                DependencyService.RegisterSingleton<IPushTopicService>(new PushTopicService(this));
                DependencyService.RegisterSingleton<ILocalNotificationsService>(new LocalNotificationsService(this));
                DependencyService.RegisterSingleton<IAppSettingsHelper>(new AppSettingsHelper(this));
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, OnActionSheet);
                if (RuntimePlatform == Device.UWP)
                {
                    ConfigureLogFile();
                }

                App = new App();
                App.PropertyChanged += OnAppPropertyChanged;
                App.SendStart();
                ShowMainPage(App.MainPage);
                return App;
            });
        }

        /// <summary>
        /// Runs the action on the main thread.
        /// </summary>
        public Task Run(Action action) => MainThread.Run(action);

        /// <summary>
        /// Runs the function on the main thread and gives its result.
        /// </summary>
        public Task<T> Run<T>(Func<T> function) => MainThread.Run(function);

        /// <summary>
        /// Runs the asynchronous action on the main thread.
        /// </summary>
        public Task Run(Func<Task> action) => MainThread.Run(action);

        /// <summary>
        /// Runs the asynchronous function on the main thread and gives its result.
        /// </summary>
        public Task<T> Run<T>(Func<Task<T>> function) => MainThread.Run(function);

        /// <summary>
        /// Moves the phone's clock forward, running once every Device.StartTimer timer whose
        /// interval has elapsed (MainViewModel's five-minute check, for one).
        /// </summary>
        public Task AdvanceTime(TimeSpan time) => MainThread.AdvanceTime(time);

        /// <summary>
        /// Waits until the condition, checked on the main thread, holds; throws TimeoutException
        /// after <paramref name="timeout"/> (10 seconds unless given).
        /// </summary>
        public async Task WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            await WaitFor(() => condition() ? (object)true : null, timeout);
        }

        /// <summary>
        /// Waits until the function, called on the main thread, gives something other than null,
        /// and gives that; throws TimeoutException after <paramref name="timeout"/> (10 seconds
        /// unless given).
        /// </summary>
        public async Task<T> WaitFor<T>(Func<T> find, TimeSpan? timeout = null) where T : class
        {
            DateTime end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (true)
            {
                T found = await MainThread.Run(find);
                if (found != null)
                {
                    return found;
                }
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Не дождались за " + (timeout ?? TimeSpan.FromSeconds(10)).TotalSeconds + " с; на экране: " + Screen?.GetType().Name);
                }
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Stops the main thread and lets go of the system's events.
        /// </summary>
        public void Dispose()
        {
            ToastExtensions.ToastShown -= OnToastShown;
            Share.Requested -= OnShareRequested;
            Launcher.Opened -= OnLauncherOpened;
            MainThread.Dispose();
        }

        internal void ShowLaunch(Uri uri)
        {
            Launches.Add(uri);
            Console.WriteLine("[launcher] " + uri);
        }

        internal void ShowSettingsOpened()
        {
            SettingsOpenedCount++;
            Console.WriteLine("[settings] открыты настройки приложения");
        }

        /// <summary>
        /// A new process has none of the previous app's MessagingCenter subscribers, services
        /// resolved through DependencyService (a repository holds its database path) or
        /// Application.Current.
        /// </summary>
        private static void ResetProcessState()
        {
            const BindingFlags staticMember = BindingFlags.NonPublic | BindingFlags.Static;
            const BindingFlags instanceMember = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", staticMember | instanceMember).Invoke(MessagingCenter.Instance, null);
            ((System.Collections.IDictionary)typeof(DependencyService).GetField("DependencyImplementations", staticMember).GetValue(null)).Clear();
            Xamarin.Forms.Application.Current = null;
        }

        /// <summary>
        /// As the UWP head does: LogService's logger "file" writes to log.txt in the local data
        /// folder.
        /// </summary>
        private static void ConfigureLogFile()
        {
            var config = new LoggingConfiguration();
            var file = new FileTarget(LogService.FileTargetName)
            {
                FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "log.txt")
            };
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, file, LogService.FileTargetName);
            LogManager.Configuration = config;
        }

        private void ShowCrash(Exception ex)
        {
            Crashes.Add(ex);
            Console.WriteLine("[crash] " + ex);
        }

        private void OnAlert(Page sender, AlertArguments args)
        {
            object answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            bool accepted = args.Accept != null && (Equals(answer, true) || Equals(answer, args.Accept));
            var buttons = new List<string>();
            if (args.Accept != null)
            {
                buttons.Add(args.Accept);
            }
            if (args.Cancel != null)
            {
                buttons.Add(args.Cancel);
            }
            ShowDialog(new Dialog(args.Title, args.Message, buttons, accepted ? args.Accept : args.Cancel));
            MainThread.Post(_ => args.SetResult(accepted), null);
        }

        private void OnActionSheet(Page sender, ActionSheetArguments args)
        {
            var buttons = new List<string>();
            if (args.Destruction != null)
            {
                buttons.Add(args.Destruction);
            }
            buttons.AddRange(args.Buttons);
            if (args.Cancel != null)
            {
                buttons.Add(args.Cancel);
            }
            string answer = Answers.Count > 0 ? Answers.Dequeue() as string : null;
            string picked = answer != null && buttons.Contains(answer) ? answer : args.Cancel;
            ShowDialog(new Dialog(args.Title, null, buttons, picked));
            MainThread.Post(_ => args.SetResult(picked), null);
        }

        private void ShowDialog(Dialog dialog)
        {
            Dialogs.Add(dialog);
            Console.WriteLine("[dialog] " + dialog);
        }

        private void OnToastShown(object sender, string message)
        {
            Toasts.Add(message);
            Console.WriteLine("[toast] " + message);
        }

        private void OnShareRequested(object sender, ShareTextRequest request)
        {
            Shares.Add(request);
            Console.WriteLine("[share] " + request.Title + ": " + request.Uri);
        }

        private void OnLauncherOpened(object sender, Uri uri)
        {
            ShowLaunch(uri);
        }
    }

    /// <summary>
    /// An alert or action sheet the app showed, and the button the user pressed.
    /// </summary>
    public sealed class Dialog
    {
        /// <summary>
        /// Records a dialog.
        /// </summary>
        public Dialog(string title, string message, IReadOnlyList<string> buttons, string answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons;
            Answer = answer;
        }

        /// <summary>
        /// The title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// The message (an alert's; null for an action sheet).
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// The buttons, as shown.
        /// </summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// The button pressed.
        /// </summary>
        public string Answer { get; }

        /// <summary>
        /// "Title: message [buttons] -> answer".
        /// </summary>
        public override string ToString()
        {
            return Title + ": " + Message + " [" + string.Join(" | ", Buttons) + "] -> " + Answer;
        }
    }
}
