using Xamarin.Forms;

namespace Architect.MobileApp.Views
{
	public partial class CompilationsPage : ContentPage
	{
	}
}
