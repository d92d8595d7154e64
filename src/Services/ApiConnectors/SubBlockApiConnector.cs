using Architect.MobileApp.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{ 
    /// <summary>
    /// Класс API для работы с бизнес-блоками
    /// </summary>
    public class SubBlockApiConnector : BaseApiConnector
    {
        /// <summary>
        /// Дочерние бизнес-блоки
        /// </summary>
        private IDictionary<string, IList<Block>> _subBlocks = new Dictionary<string, IList<Block>>();

        /// <summary>
        /// Асинхронный запрос дочерних бизнес-блоков с сервера и выдача из SubBlockApiConnector
        /// </summary>
        /// <param name="parent">Родительский бизнес-блок</param>
        /// <returns>Список бизнес-блоков</returns>
        public async Task<IList<Block>> RefeshAndGetItemsAsync(string parent)
        {
            // Offline, this reads the list cached by an earlier fetch for the same parent, or an
            // empty list for a parent never fetched.
            if (IsConnected)
            {
                using (var client = new HttpClient())
                {
                    client.BaseAddress = new Uri("http://docs-test.example/");
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);

                    IList<Block> blocks;
                    try 
                    {
                        var response = await client.GetStringAsync($"api/publicblocks/?parent={parent}");
                        blocks = JsonConvert.DeserializeObject<IList<Block>>(response);
                    } 
                    catch (Exception ex) 
                    {
                        LogService.LogError(ex);
                        // A failure on the list itself is rethrown, so the cache for this parent
                        // keeps its previous list.
                        throw;
                    }

                    LogService.LogDebug($"SubBlockApi. Получено {blocks.Count} сущностей");
                    
                    foreach (var blk in blocks)
                    {
                        // Only blocks with an ImageId get a second request. A failed image request
                        // is only logged, so that block keeps the Image it was deserialized with
                        // and the rest still load.
                        if (blk.ImageId != null)
                        {
                            try 
                            {
                                blk.Image = await client.GetStringAsync(string.Format("File/Index/{0}", blk.ImageId));
                            }
                            catch (Exception ex) 
                            {
                                LogService.LogError(ex);
                            }
                        }
                    }

                    // The cache is written only after all image requests finish, so readers never
                    // see a list still missing images.
                    _subBlocks[parent] = blocks;
                }
            }

            return await GetItemsAsync(parent);
        }

        /// <summary>
        /// Асинхронный запрос дочерних бизнес-блоков с SubBlockApiConnector
        /// <param name="parent">Родительский бизнес-блок</param>
        /// <returns>Список бизнес-блоков</returns>
        /// </summary>
        public async Task<IList<Block>> GetItemsAsync(string parent)
        {
            // Adds an empty list for an unknown parent. After that, an offline refresh for the
            // same parent returns this empty list.
            if (!_subBlocks.ContainsKey(parent))
            {
                _subBlocks[parent] = new List<Block>();
            }

            return await Task.FromResult(_subBlocks[parent]);
        }
    }
}
