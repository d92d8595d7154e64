/*
 * Builds the app's Shell page with a MainViewModel as its binding context and, when App has
 * flagged a notification channel error, sends one "NotificationChannelError" message through
 * MessagingCenter. On UWP it also watches the home tab and passes its badge text to the
 * BadgeService whenever that text changes.
 */
namespace Architect.MobileApp.Views
{
    using Architect.MobileApp.Controls;
    using Architect.MobileApp.Services;
    using Architect.MobileApp.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.ComponentModel;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : Shell
    {
        private readonly MainViewModel viewModel = new MainViewModel();

        public MainPage()
        {
            InitializeComponent();

            BindingContext = viewModel;

            // Text DataBinding to Platform Badge does not work since UWP
            // so we need to manually handle it for UWP
            if (Device.RuntimePlatform == "UWP")
            {
                HomeTab.PropertyChanged += Tab_PropertyChanged;
            }

            HandleNotificationChannelError();
        }

        private static void HandleNotificationChannelError()
        {
            if (App.NotificationChannelErrorOccurred)
            {
                // The flag is cleared before sending, so a later MainPage built from the same flag
                // state does not repeat the message.
                App.NotificationChannelErrorOccurred = false;
                MessagingCenter.Send(Application.Current, "NotificationChannelError");
            }
        }

        private void Tab_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler sees every property change on the tab, so anything other than the badge
            // text is ignored.
            if (e.PropertyName == Badge.TextProperty.PropertyName)
            {
                if (sender is Tab tab)
                {
                    if (tab.Parent is TabBar tabBar)
                    {
                        // ParentPosition is the tab's index within its TabBar, for example 0 for
                        // the first tab, or -1 if the tab is missing from Items.
                        DependencyService.Get<BadgeService>()
                            .OnTextChanged(new BadgeTextChangedEventArgs
                            {
                                ParentPosition = tabBar.Items.IndexOf(tab),
                                Text = Badge.GetText(tab)
                            });
                    }
                }
            }
        }
    }
}
