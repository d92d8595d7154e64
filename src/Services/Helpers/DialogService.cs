/*
 * Shows alert dialogs on the application's current main page, which must exist at the time of the
 * call. The four-argument overload returns true when the accept button is chosen; the
 * three-argument overload shows a single dismiss button.
 */
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Architect.MobileApp.Services.Helpers
{
    public class DialogService
    {
        public async Task<bool> ShowDialog(string title, string question, string accept, string cancel)
        {
            return await Application.Current.MainPage.DisplayAlert(title, question, accept, cancel);
        }
        public async Task ShowDialog(string title, string question, string cancel)
        {
            await Application.Current.MainPage.DisplayAlert(title, question, cancel);
        }
    }
}
