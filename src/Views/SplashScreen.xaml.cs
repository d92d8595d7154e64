/*
 * Shows a splash page bound to its own view model, reports orientation on each size change, and
 * once the view model's start-up finishes, swaps the app's main page for MainPage.
 */
using Architect.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views {

	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class SplashScreen : ContentPage {

		#region Props

		private readonly SplashScreenViewModel _viewModel = new SplashScreenViewModel();

		#endregion

		#region Constructors

		public SplashScreen() {
			InitializeComponent();

			BindingContext = _viewModel;
		}

		#endregion

		#region Functions

		protected override void OnSizeAllocated( double width, double height ) {
			base.OnSizeAllocated( width, height );

			// Square sizes count as portrait: 400 by 400 passes true.
			_viewModel.ChangeOrientationCommand.Execute( height >= width );
		}

		#endregion

		#region Event Functions

		protected override async void OnAppearing() {
			base.OnAppearing();

			await _viewModel.InitApplication();

			// From here MainViewModel shows the push-channel error, so it is shown once.
			MessagingCenter.Unsubscribe<Application>( _viewModel, "NotificationChannelError" );

			// Replaced only after InitApplication completes.
			Application.Current.MainPage = new MainPage();
		}

		#endregion
	}

}
