/*
 * Shows one image inside a zoom control, taking its path from the "image" navigation query and
 * unescaping it into the view model. On appearing and on each size change, the frame's aspect
 * ratio is set from orientation: 1.48 in portrait, otherwise 0.5. Size changes rebuild the frame
 * around a new Image that copies the old one's source and aspect.
 */
using System;
using Architect.MobileApp.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.ViewModels;

namespace Architect.MobileApp.Views
{
	[QueryProperty("ImagePath", "image")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FullImagePage : ContentPage
	{
        public string ImagePath { set => _viewModel.ImagePath = Uri.UnescapeDataString(value); }

        private FullImageViewModel _viewModel = new FullImageViewModel();
        bool _isZoomControlRebuilding;
        public FullImagePage()
        {
            InitializeComponent();
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (ZoomControl.Content as AspectRatioContentView).AspectRatio = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 1.48 : 0.5;
            _viewModel.InitCommand.Execute(null);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The flag stops re-entry if replacing ZoomControl.Content below starts another size
            // allocation during the rebuild.
            if (!_isZoomControlRebuilding)
            {
                _isZoomControlRebuilding = true;
                AspectRatioContentView aspectRatioContentView = new AspectRatioContentView();
                aspectRatioContentView.AspectRatio = DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Portrait ? 1.48 : 0.5;
                Image image = new Image();
                // These reads must come before ZoomControl.Content is replaced, or they would read
                // the new, empty Image.
                image.Aspect = (((ZoomControl.Content as AspectRatioContentView).Content) as Image).Aspect;
                image.Source = (((ZoomControl.Content as AspectRatioContentView).Content) as Image).Source;
                aspectRatioContentView.Content = image;
                ZoomControl.Content = aspectRatioContentView;
                _isZoomControlRebuilding = false;
            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // In Shell navigation, ".." returns to the previous page.
            await Shell.Current.GoToAsync("..");
        }
    }
}
