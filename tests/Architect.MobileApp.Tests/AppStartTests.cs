using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using Newtonsoft.Json.Linq;
using PhonePlatform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The app's real start on the phone platform stand-in against the portal API stand-in:
    /// splash screen, initialisation, the Shell, the Home page.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class AppStartTests
    {
        private readonly AppFixture _app;

        public AppStartTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task StartEndsOnTheHomeTabOfTheShellWithFiveTabs()
        {
            using Phone phone = await _app.StartAppAsync();

            List<string> tabs = await phone.Run(() =>
                ((Shell)phone.App.MainPage).CurrentItem.Items.Select(tab => tab.CurrentItem.Route).ToList());

            Assert.Equal(new[] { "home", "blocks", "compilations", "search", "settings" }, tabs);
            Assert.IsType<HomePage>(phone.Screen);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SecondStartOnTheSameDataKeepsOneMainCompilation()
        {
            string dataFolder = _app.NewDataFolder();
            using (await _app.StartAppAsync(dataFolder))
            {
            }

            using Phone phone = await _app.StartAppAsync(dataFolder);

            // A new repository reads the database in the data folder of this start.
            IList<Compilation> compilations = await new CompilationRepository().GetItemsAsync();
            Compilation main = Assert.Single(compilations);
            Assert.True(main.IsMain);
            Assert.Equal("Общее (все избранные документы)", main.Name);
            Assert.True(Preferences.Get("IsNeedSubscriptionsNotification", false));
        }

        [Fact]
        public async Task HomeDailyListShowsTheStandInsBlocksWithTodaysCounts()
        {
            using Phone phone = await _app.StartAppAsync();
            var home = (HomePage)phone.Screen;
            var viewModel = (HomeViewModel)home.BindingContext;
            await phone.WaitUntil(() => viewModel.DailyBlocks.Any() && !viewModel.IsRefreshingDailyBlocks);

            // What the stand-in serves, read past the app: the blocks and today's count per block.
            JArray blocks;
            Dictionary<string, int> today;
            using (var client = new HttpClient())
            {
                blocks = JArray.Parse(await client.GetStringAsync("http://docs-portal.example/api/publicblocks/"));
                today = JArray.Parse(await client.GetStringAsync("http://docs-portal.example/api/blockstatistics/daily"))
                    .ToDictionary(statistic => (string)statistic["Block"], statistic => (int)statistic["DocumentsCount"]);
            }
            // A block with children counts the documents of its children.
            int Count(JToken block) => ((JArray)block["Items"]).Any()
                ? block["Items"].Sum(Count)
                : today.GetValueOrDefault((string)block["Code"]);

            Assert.Equal(
                blocks.Select(block => ((string)block["ShortName"], Count(block))),
                viewModel.DailyBlocks.Select(block => (block.Block.ShortName, block.DocumentsCount)));
            Assert.Contains(viewModel.DailyBlocks, block => block.DocumentsCount > 0);

            // On the screen a row shows a block's name and, when it has documents today, their
            // count; a block with children shows its first two children's rows instead.
            var rows = new List<string>();
            foreach (JToken block in blocks)
            {
                IEnumerable<JToken> shown = ((JArray)block["Items"]).Any() ? block["Items"].Take(2) : new[] { block };
                foreach (JToken row in shown)
                {
                    rows.Add((string)row["ShortName"]);
                    if (Count(row) > 0)
                    {
                        rows.Add(Count(row).ToString());
                    }
                }
            }
            IReadOnlyList<string> texts = await phone.Run(() => phone.Texts(phone.Find<CollectionView>(home)));
            Assert.Equal(rows, texts);
        }
    }
}
