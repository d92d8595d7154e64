/*
 * Fetches the list of signatory authorities from the web API and keeps the last successful result
 * in memory. RefeshAndGetItemsAsync replaces that cache when the device has internet access and
 * otherwise returns it unchanged. GetItemsAsync only reads the cache, so it stays empty until a
 * refresh has succeeded.
 */
using Architect.MobileApp.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{
    public class AuthorityApiConnector : BaseApiConnector
    {
        /// <summary>
        /// Starts as an empty list, so a read before any refresh gets zero items rather than null.
        /// </summary>
        private IList<Authority> _authorities = new List<Authority>();
        public AuthorityApiConnector()
        {

        }

        public async Task<IList<Authority>> RefeshAndGetItemsAsync()
        {
            if (IsConnected)
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    // A request or parse failure propagates to the caller before the field is
                    // assigned, so the previous cached list survives.
                    var json = await client.GetStringAsync("api/signatoryauthorities/");
                    _authorities = await Task.Run(() => JsonConvert.DeserializeObject<IList<Authority>>(json));
                }
                LogService.LogDebug($"AuthorityApi. Получено {_authorities.Count} сущностей");
            }
            return _authorities;
        }
        public async Task<IList<Authority>> GetItemsAsync()
        {
            return await Task.FromResult(_authorities);
        }
    }
}
