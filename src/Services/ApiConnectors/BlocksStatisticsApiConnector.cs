/*
 * Fetches block statistics for three periods (daily, weekly and monthly), each from its own
 * endpoint and into its own cached list. Every period has a pair of methods: the refresh variant
 * queries the server when the device is online and replaces only that period's cache, and the
 * plain getter returns the cache without network access. The three caches are independent, so
 * refreshing one period leaves the other two as they were, and all three start as empty lists.
 */
using Architect.MobileApp.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Architect.MobileApp.Services.ApiConnectors
{
    public class BlocksStatisticsApiConnector : BaseApiConnector
    {
        private IList<BlocksStatistics> _dailyStatistics = new List<BlocksStatistics>();
        private IList<BlocksStatistics> _weeklyStatistics = new List<BlocksStatistics>();
        private IList<BlocksStatistics> _monthlyStatistics = new List<BlocksStatistics>();

        public BlocksStatisticsApiConnector()
        {

        }

        public async Task<IList<BlocksStatistics>> RefeshAndGetDailyItemsAsync()
        {
            if (IsConnected)
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    // The field is assigned only after the response has arrived and been parsed; a
                    // timeout or HTTP error propagates and the old daily list stays.
                    _dailyStatistics = JsonConvert.DeserializeObject<IList<BlocksStatistics>>(await client.GetStringAsync("api/blockstatistics/daily"));
                }
                LogService.LogDebug($"BlocksStatisticsApi. Получено {_dailyStatistics.Count} дневных сущностей");
            }
            return _dailyStatistics;
        }
        public async Task<IList<BlocksStatistics>> GetDailyItemsAsync()
        {
            return await Task.FromResult(_dailyStatistics);
        }

        /// <summary>
        /// Mirrors the daily refresh, differing only in the endpoint, the target field and the log
        /// text.
        /// </summary>
        public async Task<IList<BlocksStatistics>> RefeshAndGetWeeklyItemsAsync()
        {
            if (IsConnected)
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    _weeklyStatistics = JsonConvert.DeserializeObject<IList<BlocksStatistics>>(await client.GetStringAsync("api/blockstatistics/weekly"));
                }
                LogService.LogDebug($"BlocksStatisticsApi. Получено {_weeklyStatistics.Count} недельных сущностей");
            }
            return _weeklyStatistics;
        }
        public async Task<IList<BlocksStatistics>> GetWeeklyItemsAsync()
        {
            return await Task.FromResult(_weeklyStatistics);
        }

        /// <summary>
        /// Mirrors the daily refresh, differing only in the endpoint, the target field and the log
        /// text.
        /// </summary>
        public async Task<IList<BlocksStatistics>> RefeshAndGetMonthlyItemsAsync()
        {
            if (IsConnected)
            {
                using (HttpClient client = new HttpClient())
                {
                    client.BaseAddress = new Uri(baseUrl);
                    client.Timeout = TimeSpan.FromSeconds(timeOutSeconds);
                    _monthlyStatistics = JsonConvert.DeserializeObject<IList<BlocksStatistics>>(await client.GetStringAsync("api/blockstatistics/monthly"));
                }
                LogService.LogDebug($"BlocksStatisticsApi. Получено {_monthlyStatistics.Count} месячных сущностей");
            }
            return _monthlyStatistics;
        }
        public async Task<IList<BlocksStatistics>> GetMonthlyItemsAsync()
        {
            return await Task.FromResult(_monthlyStatistics);
        }
    }
}
