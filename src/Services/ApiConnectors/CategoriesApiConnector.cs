/*
 * Fetches the categories of one block from the web API on every call, with no caching. When
 * offline it returns a new empty list instead of throwing, so callers cannot tell being offline
 * from a block that has no categories.
 */
using Architect.MobileApp.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Xamarin.Essentials;

namespace Architect.MobileApp.Services.ApiConnectors
{
    public class CategoriesApiConnector : BaseApiConnector
    {
        public CategoriesApiConnector()
        {

        }

        public async Task<IList<Category>> GetItemsAsync(string block)
        {
            if (IsConnected)
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    // The block value is appended to the query string as given; for example, block
                    // "abc" requests api/categories/?block=abc. Request and parse errors propagate
                    // to the caller.
                    IList<Category> categories = JsonConvert.DeserializeObject<IList<Category>>(await client.GetStringAsync("api/categories/?block=" + block));
                    LogService.LogDebug($"CategoriesApi. Получено {categories.Count} сущностей");
                    return categories;
                }
            }
            else
            {
                return new List<Category>();
            }
        }
    }
}
