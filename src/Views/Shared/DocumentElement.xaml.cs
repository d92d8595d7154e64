using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views.Shared
{
    /// <summary>
    /// Строка документа в списках: название, дата публикации, ЕО номер, отметки "новый" и "в избранном"
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentElement : ContentView
    {
        public DocumentElement()
        {
            InitializeComponent();
        }
    }
}
