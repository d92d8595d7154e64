// Stands in for the phone platform (Forms.Init and a platform head): the screen. As the head's
// renderers do, it shows the app's main page and, for a Shell, the page of the current tab
// (created through IShellContentController.GetOrCreateContent) or the page pushed on top, modal
// pages included: a page shown is platform-enabled, gets the screen's size and Appearing; the page
// it replaces gets Disappearing.
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PhonePlatform
{
    public sealed partial class Phone
    {
        private Page _mainPage;
        private Page _screen;

        /// <summary>
        /// The screen's size in device-independent units: 360 by 640 (portrait) unless changed
        /// with <see cref="SetScreenSize"/>.
        /// </summary>
        public Size ScreenSize { get; private set; } = new Size(360, 640);

        /// <summary>
        /// The page on the screen: the app's main page, or within the Shell the current tab's page
        /// or the page pushed on top of it.
        /// </summary>
        public Page Screen => _screen;

        /// <summary>
        /// Waits until a page of type T is on the screen and gives it.
        /// </summary>
        public Task<T> WaitForScreen<T>(System.TimeSpan? timeout = null) where T : Page
        {
            return WaitFor(() => _screen as T, timeout);
        }

        /// <summary>
        /// Resizes the screen (turning the phone: wider than tall is landscape): the pages shown
        /// get the new size, and DeviceDisplay the orientation.
        /// </summary>
        public Task SetScreenSize(Size size)
        {
            return Run(() =>
            {
                ScreenSize = size;
                if (_mainPage != null)
                {
                    Allocate(_mainPage);
                }
                if (_screen != null && _screen != _mainPage)
                {
                    Allocate(_screen);
                }
            });
        }

        private void OnAppPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == App && e.PropertyName == nameof(Xamarin.Forms.Application.MainPage))
            {
                MainThread.Post(_ => ShowMainPage(App.MainPage), null);
            }
        }

        private void ShowMainPage(Page page)
        {
            if (page == _mainPage)
            {
                return;
            }
            if (_mainPage is Shell oldShell)
            {
                oldShell.PropertyChanged -= OnShellPropertyChanged;
            }
            if (_screen != null && _screen != _mainPage)
            {
                _screen.SendDisappearing();
            }
            _mainPage?.SendDisappearing();

            _mainPage = page;
            _screen = null;
            page.IsPlatformEnabled = true;
            Allocate(page);
            if (page is Shell shell)
            {
                shell.PropertyChanged += OnShellPropertyChanged;
                shell.SendAppearing();
                ShowShellPage(shell);
            }
            else
            {
                _screen = page;
                page.SendAppearing();
            }
        }

        /// <summary>
        /// The Shell's state follows every navigation: tab switches, pushes and pops.
        /// </summary>
        private void OnShellPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == _mainPage && e.PropertyName == nameof(Shell.CurrentState))
            {
                MainThread.Post(_ => ShowShellPage((Shell)sender), null);
            }
        }

        /// <summary>
        /// Shows the page the Shell is at: the top modal page, the top of the current tab's
        /// navigation stack, or the tab's own page, created here as the platform does.
        /// </summary>
        private void ShowShellPage(Shell shell)
        {
            ShellSection section = shell.CurrentItem?.CurrentItem;
            if (section?.CurrentItem == null)
            {
                return;
            }
            Page root = ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            IReadOnlyList<Page> modal = shell.Navigation.ModalStack;
            Page page = modal.Count > 0 ? modal[modal.Count - 1] : section.Stack.Count > 1 ? section.Stack[section.Stack.Count - 1] : root;
            if (page == _screen)
            {
                return;
            }
            _screen?.SendDisappearing();
            _screen = page;
            page.IsPlatformEnabled = true;
            Allocate(page);
            page.SendAppearing();
        }

        /// <summary>
        /// Gives the page the whole screen; DeviceDisplay's orientation follows.
        /// </summary>
        private void Allocate(Page page)
        {
            DeviceDisplay.MainDisplayInfo = new DisplayInfo(ScreenSize.Width > ScreenSize.Height ? DisplayOrientation.Landscape : DisplayOrientation.Portrait);
            page.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height));
        }
    }
}
