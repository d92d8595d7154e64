/*
 * Fetches documents, their text, page-image addresses and search results from the documents web
 * service, deserializing the JSON replies with Json.NET. Each network method first checks
 * IsConnected; when it is false, the method returns an empty result (null, false, an empty list or
 * zero) without sending a request. Every request builds its own HttpClient with the same base
 * address and the timeOutSeconds timeout, and disposes it on return. Search calls turn a
 * SearchObject into a query string through GetRequestString, so that object's paging and sorting
 * fields decide what comes back.
 */
using Architect.MobileApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{
    /// <summary>
    /// Класс доступа к API
    /// </summary>
    public class DocumentApiConnector : BaseApiConnector
    {
        /// <summary>
        /// Асинхронный запрос получения документа
        /// </summary>
        /// <param name="eoNumber">ЕО номер документа</param>
        /// <returns>Документ</returns>
        public virtual async Task<Document> GetDocumentAsync(string eoNumber)
        {
            if (IsConnected)
            {
                // Failures from GetStringAsync, such as a non-success status or a timeout, are not
                // caught here and reach the caller.
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    string uri = $"api/document/?eoNumber={eoNumber}";
                    var response = await client.GetStringAsync(uri);
                    Document document = JsonConvert.DeserializeObject<Document>(response);

                    LogService.LogDebug($"DocumentApi. Получен документ {eoNumber}");
                    return document;
                }
            }
            return null;
        }

        /// <summary>
        /// Проверяет наличие текста документа
        /// </summary>
        /// <param name="eoNumber">ЕО номер документа</param>
        /// <returns>True, если есть текст документа</returns>
        public virtual async Task<bool> IsDocumentTextExistsAsync(string eoNumber)
        {
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    string uri = $"api/documenttext/?eoNumber={eoNumber}";
                    // Starts false, so a failed request or an unparsable reply yields false after
                    // the error is logged, instead of throwing as GetDocumentAsync does.
                    bool isExist = false;
                    try
                    {
                        var response = await client.GetStringAsync(uri);
                        isExist = JsonConvert.DeserializeObject<bool>(response);
                    }
                    catch (Exception ex)
                    {
                        LogService.LogError(ex);
                    }

                    return isExist;
                }
            }
            return false;
        }

        /// <summary>
        /// Асинхронный запрос текста документа
        /// </summary>
        /// <param name="eoNumber">ЕО номер документа</param>
        /// <returns>Текст документа</returns>
        public virtual async Task<NtcText> GetDocumentTextAsync(string eoNumber)
        {
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    // Uses a different path from the existence check in IsDocumentTextExistsAsync.
                    // The reply is an NtcText, whose Status and Error fields arrive alongside the
                    // text.
                    string uri = $"api/document/text?eoNumber={eoNumber}";
                    var response = await client.GetStringAsync(uri);
                    NtcText documentText = JsonConvert.DeserializeObject<NtcText>(response);

                    LogService.LogDebug($"DocumentApi. Получен текст документа {eoNumber}");
                    return documentText;
                }
            }
            return null;
        }

        /// <summary>
        /// Получить строки запросов на получения изображений документов
        /// </summary>
        /// <param name="id">ID документа</param>
        /// <param name="firstImageNumber">Изображение начала документа</param>
        /// <param name="lastImageNumber">Изображение конца документа</param>
        /// <returns>Список строк запросов</returns>
        public virtual List<string> GetDocumentImages(Guid id, int firstImageNumber, int lastImageNumber)
        {
            // Only builds address strings and sends no request, so it neither checks IsConnected
            // nor runs asynchronously. Bounds are inclusive: first 2 and last 4 give three
            // addresses, for pages 2, 3 and 4. A first number greater than the last gives an empty
            // list.
            List<string> imageUrls = new List<string>();
            for (int i = firstImageNumber; i <= lastImageNumber; i++)
            {
                imageUrls.Add($"http://docs-test.example/GetImage?documentId={id}&pageNumber={i}");
            }

            LogService.LogDebug($"DocumentApi. Получено {imageUrls.Count} изображений для документа");
            return imageUrls;
        }

        /// <summary>
        /// Асинхронный запрос получения документов по критериям поиска
        /// </summary>
        /// <param name="searchObj">Критерии поиска</param>
        /// <returns>Список документов</returns>
        public virtual async Task<IEnumerable<Document>> GetDocumentsAsync(SearchObject searchObj)
        {
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    // GetRequestString always appends Index and PageSize, so the result is one
                    // page of matches, not all of them. With the SearchObject defaults, that is
                    // page 1 with 30 items.
                    string requestString = searchObj.GetRequestString();
                    var response = await client.GetStringAsync($"api/documents/?{requestString}");
                    DocumentContainer documentContainer = JsonConvert.DeserializeObject<DocumentContainer>(response);

                    LogService.LogDebug($"DocumentApi. Получено {documentContainer.Items.Count()} документов");
                    return documentContainer.Items;
                }
            }
            // Offline, this yields an empty list rather than null, so callers can enumerate the
            // result either way.
            return new List<Document>();
        }

        /// <summary>
        /// Получить количество
        /// </summary>
        /// <param name="searchObj">Критерии поиска</param>
        /// <returns>Количество</returns>
        public virtual async Task<int> GetDocumentsCountAsync(SearchObject searchObj)
        {
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    string requestString = searchObj.GetRequestString();
                    // Sends the same request as GetDocumentsAsync, Index and PageSize included,
                    // but reads only ItemsTotalCount, the total number of documents for the
                    // criteria.
                    var response = await client.GetStringAsync($"api/documents/?{requestString}");
                    DocumentContainer documentContainer = JsonConvert.DeserializeObject<DocumentContainer>(response);

                    LogService.LogDebug($"DocumentApi. Количество документов: {documentContainer.ItemsTotalCount}");
                    return documentContainer.ItemsTotalCount;
                }
            }
            // Offline, this returns 0, which a caller cannot tell apart from a search with no
            // matches.
            return 0;
        }
    }
}
