/*
 * Shows a document's text as an HTML page. InitCommand fetches the text for the current Number
 * through the document API connector and wraps it in a minimal HTML document bound to Html. A
 * fallback page stays in place when nothing loads.
 */
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class DocumentTextViewModel : BaseViewModel
    {
        private string _number;
        public string Number
        {
            get { return _number; }
            set
            {
                SetProperty(ref _number, value);
            }
        }

        /// <summary>
        /// Default page with a "text missing" message, kept if loading fails.
        /// </summary>
        private string html = "<!DOCTYPE html><html xmlns=\"http://www.w3.org/1999/xhtml\"><body><div>Текст отсутствует</div></body></html>";
        public string Html
        {
            get { return html; }
            set
            {
                SetProperty(ref html, value);
            }
        }

        /// <summary>
        /// Команда подгрузки информации
        /// </summary>
        public Command InitCommand { get; set; }



        /// <summary>
        /// Resolved from DependencyService on every access rather than stored.
        /// </summary>
        private DocumentApiConnector _documentApiConnector => DependencyService.Get<DocumentApiConnector>();



        public DocumentTextViewModel()
        {
            Title = "ТЕКСТ ДОКУМЕНТА";

            InitCommand = new Command(async () => await ExecuteInitCommand());
        }



        /// <summary>
        /// Метод/команда подгрузки информации
        /// </summary>
        private async Task ExecuteInitCommand()
        {
            try
            {
                // Number must be set before the command runs; it is passed to the connector as is.
                var docText = await _documentApiConnector.GetDocumentTextAsync(Number);
                // The returned text goes into the body without escaping, so any markup in it is
                // rendered as HTML.
                Html = "<!DOCTYPE html><html xmlns=\"http://www.w3.org/1999/xhtml\"><body>" +
                    docText.Text + "</body></html>";
            }
            catch (Exception e)
            {
                // Any failure, including a null result, is logged, and Html keeps its previous
                // value.
                LogService.LogError(e);
            }
        }
    }
}
