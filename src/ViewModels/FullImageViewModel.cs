/*
 * Holds the path of the image shown at full size as a bindable ImagePath, which starts empty and
 * raises change notification through the base SetProperty.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class FullImageViewModel : BaseViewModel
    {
        private string imagePath = string.Empty;
        public string ImagePath
        {
            get => imagePath;
            set => SetProperty(ref imagePath, value);
        }

        public Command InitCommand { get; set; }

        public FullImageViewModel()
        {
            InitCommand = new Command(() => ExecuteInitCommand());
        }

        private void ExecuteInitCommand()
        {
        }
    }
}
