/*
 * Loads document types from the web service. RefeshAndGetAllItemsAsync replaces the cached
 * _documentTypes list when online and returns it. GetAllItemsAsync only returns that cache, so it
 * is empty until a refresh has succeeded; offline, both methods return whatever the last
 * successful refresh stored. GetItemsAsync bypasses the cache and can filter by signatory
 * authority.
 */
using Architect.MobileApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{ 
    public class DocumentTypeApiConnector : BaseApiConnector
    {
        private IList<DocumentType> _documentTypes = new List<DocumentType>();       
       
        public DocumentTypeApiConnector() { }

    /// <summary>
    /// Запрос всех категорий с сервера и выдача из DocumentTypeApiConnector
    /// <returns>Список категорий из ApiConnector</returns>
    /// </summary>
    public async Task<IList<DocumentType>> RefeshAndGetAllItemsAsync()
        {
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    var json = await client.GetStringAsync("api/documenttypes/");
                    // Assigned only after the download and parse succeed, so an exception leaves
                    // the previous cache in place; Task.Run moves the parse onto a thread-pool
                    // thread.
                    _documentTypes = await Task.Run(() => JsonConvert.DeserializeObject<IList<DocumentType>>(json));
                }

                LogService.LogDebug($"DocumentTypeApi. Получено {_documentTypes.Count} сущностей");
            }

            return _documentTypes;
        }
       
        public async Task<IList<DocumentType>> GetAllItemsAsync()
        {
            return await Task.FromResult(_documentTypes);
        }

        public async Task<IList<DocumentType>> GetItemsAsync(Authority authority = null)
        {
            IList<DocumentType> documentTypes = new List<DocumentType>();

            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    // A null authority means no query string and the unfiltered list; otherwise
                    // the authority's Id is sent as SignatoryAuthorityId. Offline, the new empty
                    // list is returned.
                    string getParameters = authority != null ? $"?SignatoryAuthorityId={authority.Id}" : string.Empty;
                    var json = await client.GetStringAsync($"api/documenttypes/{getParameters}");

                    documentTypes = await Task.Run(() => JsonConvert.DeserializeObject<IList<DocumentType>>(json));
                }

                LogService.LogDebug($"DocumentTypeApi. Получено {documentTypes.Count} сущностей");
            }

            return documentTypes;
        }
    }
}
