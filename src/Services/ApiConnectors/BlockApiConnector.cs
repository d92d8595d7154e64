/*
 * Loads the public block tree from the web API, fills in each block's image with one extra request
 * per image, and caches the finished tree. A refresh runs only with internet access. The new tree
 * replaces the cache only after every image has loaded, so if any step throws, GetItemsAsync keeps
 * returning the previous tree.
 */
using Architect.MobileApp.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{
    public class BlockApiConnector : BaseApiConnector
    {
        private IList<Block> _blocks = new List<Block>();

        public BlockApiConnector()
        {

        }

        public async Task<IList<Block>> RefeshAndGetItemsAsync()
        {
            if (IsConnected)
            {
                IList<Block> blocks;
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    blocks = JsonConvert.DeserializeObject<IList<Block>>(await client.GetStringAsync("api/publicblocks/"));
                    LogService.LogDebug($"BlockApi. Получено {blocks.Count} сущностей");
                }
                await FillImage(blocks);
                _blocks = blocks;

            }
            return _blocks;
        }
        /// <summary>
        /// Walks the tree depth first: a block with an ImageId gets its image, then its Items are
        /// handled recursively when IsHasChildren is set. Each level of recursion opens its own
        /// HttpClient and the requests run one after another, so a tree holding N images makes N
        /// sequential calls.
        /// </summary>
        private async Task FillImage(IList<Block> blocks)
        {
            using (HttpClient client = new HttpClient())
            {
                client.BaseAddress = new Uri(baseUrl);
                client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                foreach (Block blk in blocks)
                {
                    if (blk.ImageId.HasValue)
                    {
                        // The image is requested by its ImageId, and the string is stored as the
                        // response returns it.
                        blk.Image = await client.GetStringAsync($"File/Index/{blk.ImageId}");
                    }
                    if (blk.IsHasChildren)
                    {
                        await FillImage(blk.Items);
                    }
                }
            }
        }
        public async Task<IList<Block>> GetItemsAsync()
        {
            return await Task.FromResult(_blocks);
        }
    }
}
