/*
 * Holds view-model state shared by screens: a busy flag and a title, both stored through the
 * inherited SetProperty, plus a dialog helper.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Helpers;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class BaseViewModel : NotifyModel
    {
        /// <summary>
        /// Resolved from DependencyService on every access rather than kept in a field.
        /// </summary>
        public DialogService DialogService => DependencyService.Get<DialogService>();
        bool isBusy = false;
        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        string title = string.Empty;
        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }
    }
}
