using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using Newtonsoft.Json;
using PhonePlatform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// Browsing from the Разделы tab: blocks, sub-blocks, categories, a block's documents, and
    /// subscribing on the way.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class BrowsingTests
    {
        private readonly AppFixture _app;

        public BrowsingTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task BlocksTabShowsBlocksWithTheirFirstTwoChildrenAndOpensTheTappedOne()
        {
            using Phone phone = await _app.StartAppAsync();
            BlocksPage page = await OpenBlocksTab(phone);
            List<Block> blocks = await Get<List<Block>>("http://docs-portal.example/api/publicblocks/");

            var rows = new List<string>();
            foreach (Block block in blocks)
            {
                if (block.IsHasChildren)
                {
                    rows.Add(block.Name);
                }
                foreach (Block shown in block.IsHasChildren ? block.Items.Take(2) : new[] { block })
                {
                    rows.Add(shown.Name);
                    rows.Add(shown.Description);
                }
            }
            Assert.Equal(rows, await phone.Run(() => phone.Texts(phone.Find<CollectionView>(page))));

            // A child of a block opens the documents of the child.
            await phone.Tap((View)await phone.WaitFor(() => phone.FindByText(page, "Государственная Дума Федерального Собрания Российской Федерации")));
            BlockPage documents = await phone.WaitForScreen<BlockPage>();
            Assert.Equal("state_duma", ((BlockViewModel)documents.BindingContext).SearchObject.Block);
            Assert.Equal("ГОСУДАРСТВЕННАЯ ДУМА ФЕДЕРАЛЬНОГО СОБРАНИЯ РОССИЙСКОЙ ФЕДЕРАЦИИ", await phone.Run(() => phone.Texts(documents)[0]));

            // A block of agencies opens its sub-blocks.
            await phone.Back();
            await phone.WaitForScreen<BlocksPage>();
            await phone.Tap((View)await phone.WaitFor(() => phone.FindByText(page, "Федеральные органы исполнительной власти")));
            SubBlocksPage subBlocks = await phone.WaitForScreen<SubBlocksPage>();
            Assert.Equal("federal_authorities", ((SubBlocksViewModel)subBlocks.BindingContext).ParentBlock.Code);
            Assert.Equal("ФЕДЕРАЛЬНЫЕ ОРГАНЫ ИСПОЛНИТЕЛЬНОЙ ВЛАСТИ", ((SubBlocksViewModel)subBlocks.BindingContext).Title);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BlocksTabStartedOfflineFetchesTheBlocksOnPullOrOnTheUwpRefreshButton()
        {
            foreach (string platform in new[] { Device.Android, Device.UWP })
            {
                Connectivity.NetworkAccess = NetworkAccess.None;
                try
                {
                    using Phone phone = await _app.StartAppAsync(setUp: p =>
                    {
                        p.RuntimePlatform = platform;
                        p.Idiom = platform == Device.UWP ? TargetIdiom.Desktop : TargetIdiom.Phone;
                    });
                    await phone.GoTo("//blocks");
                    BlocksPage page = await phone.WaitForScreen<BlocksPage>();
                    var viewModel = (BlocksViewModel)page.BindingContext;
                    await phone.WaitUntil(() => !viewModel.IsRefreshing);
                    Assert.Empty(viewModel.Blocks);

                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                    if (platform == Device.UWP)
                    {
                        ToolbarItem refresh = Assert.Single(page.ToolbarItems);
                        Assert.Equal("Обновить", refresh.Text);
                        await phone.Press(refresh);
                    }
                    else
                    {
                        await phone.Run(() => phone.Find<RefreshView>(page).IsRefreshing = true);
                    }
                    await phone.WaitUntil(() => viewModel.Blocks.Count == 8 && !viewModel.IsRefreshing);
                    Assert.NotNull(await phone.Run(() => phone.FindByText(page, "Президент Российской Федерации")));
                    Assert.Empty(phone.Crashes);
                }
                finally
                {
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                }
            }
        }

        [Fact]
        public async Task SubBlocksAreGroupedBySectionFilteredByNameAndOpenCategoriesOrDocuments()
        {
            using Phone phone = await _app.StartAppAsync();
            SubBlocksPage page = await OpenSubBlocks(phone, "Федеральные органы исполнительной власти");
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page));

            string[] all =
            {
                "Министерства", "Минфин России", "Минтранс России", "Минздрав России", "Минюст России",
                "Федеральные службы", "ФНС России", "Росстат", "Роспотребнадзор",
                "Федеральные агентства", "Росимущество", "Росархив",
                "Остальные", "Банк России", "Социальный фонд России"
            };
            Assert.Equal(all, await phone.Run(() => phone.Texts(list)));
            // The arrow only on sub-blocks with categories.
            List<string> arrows = await phone.Run(() => viewModel.BlockGroups.SelectMany(group => group)
                .Where(block => phone.Find<Image>(phone.FindByContext(list, block)) != null).Select(block => block.ShortName).ToList());
            Assert.Equal(new[] { "Минфин России", "Минздрав России", "ФНС России" }, arrows);

            // The name search, as typed; a name that matches nothing shows nothing, and correcting
            // it shows the matches again.
            Entry search = await phone.Run(() => phone.Find<Entry>(page));
            await TypeAndWait(phone, viewModel, search, "мин");
            Assert.Equal(new[] { "Министерства", "Минфин России", "Минтранс России", "Минздрав России", "Минюст России" }, await phone.Run(() => phone.Texts(list)));
            await TypeAndWait(phone, viewModel, search, "минx");
            Assert.Empty(await phone.Run(() => phone.Texts(list)));
            await TypeAndWait(phone, viewModel, search, "");
            Assert.Equal(all, await phone.Run(() => phone.Texts(list)));

            await phone.Tap(await phone.Run(() => (View)phone.FindByText(list, "Минтранс России")));
            BlockPage documents = await phone.WaitForScreen<BlockPage>();
            Assert.Equal("mintrans", ((BlockViewModel)documents.BindingContext).SearchObject.Block);
            Assert.Equal("МИНИСТЕРСТВО ТРАНСПОРТА РОССИЙСКОЙ ФЕДЕРАЦИИ", ((BlockViewModel)documents.BindingContext).Title);
            await phone.Back();
            await phone.WaitForScreen<SubBlocksPage>();
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(list, "Минфин России")));
            CategoriesPage categories = await phone.WaitForScreen<CategoriesPage>();
            Assert.Equal("minfin", ((CategoriesViewModel)categories.BindingContext).ParentBlock.Code);
            Assert.Equal("МИНИСТЕРСТВО ФИНАНСОВ РОССИЙСКОЙ ФЕДЕРАЦИИ", ((CategoriesViewModel)categories.BindingContext).Title);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SubjectsShowTheSearchAndTheOtherSubBlocksLast()
        {
            using Phone phone = await _app.StartAppAsync();
            SubBlocksPage page = await OpenSubBlocks(phone, "Органы государственной власти субъектов Российской Федерации");

            Assert.Equal(
                new[]
                {
                    "Центральный федеральный округ", "г. Москва", "Московская область", "Тульская область",
                    "Северо-Западный федеральный округ", "г. Санкт-Петербург", "Ленинградская область", "Калининградская область",
                    "Приволжский федеральный округ", "Республика Татарстан", "Нижегородская область",
                    "Остальные", "г. Севастополь", "Республика Крым"
                },
                await phone.Run(() => phone.Texts(phone.Find<CollectionView>(page))));
            Assert.NotNull(await phone.Run(() => phone.Find<Entry>(page)));
        }

        [Fact]
        public async Task SubBlocksPageSubscribesAndUnsubscribesTheParent()
        {
            using Phone phone = await _app.StartAppAsync();
            SubBlocksPage page = await OpenSubBlocks(phone, "Федеральные органы исполнительной власти");
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            Assert.Equal("Подписаться", viewModel.SubscriptionText);

            await phone.Tap(await phone.Run(() => phone.Find<Image>(page)));
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Отписаться");
            Assert.Equal(new string(Services.Helpers.IconsHelper.NotificationIcon), viewModel.SubscriptionIconFontSource.Glyph);
            Subscription subscription = Assert.Single(await new Services.Repositories.SubscriptionRepository().GetItemsAsync());
            Assert.Equal(("federal_authorities", null, "Федеральные органы исполнительной власти"), (subscription.BlockCode, subscription.CategoryCode, subscription.Name));
            await phone.WaitUntil(() => phone.SubscribedTopics.Contains("federal_authorities_"));

            await phone.Tap(await phone.Run(() => phone.Find<Image>(page)));
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Подписаться");
            Assert.Equal(new string(Services.Helpers.IconsHelper.NoneNotificationIcon), viewModel.SubscriptionIconFontSource.Glyph);
            Assert.Empty(await new Services.Repositories.SubscriptionRepository().GetItemsAsync());
            await phone.WaitUntil(() => !phone.SubscribedTopics.Any());
        }

        private static async Task<BlocksPage> OpenBlocksTab(Phone phone)
        {
            await phone.GoTo("//blocks");
            BlocksPage page = await phone.WaitForScreen<BlocksPage>();
            var viewModel = (BlocksViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.Blocks.Any() && !viewModel.IsRefreshing);
            return page;
        }

        private static async Task<SubBlocksPage> OpenSubBlocks(Phone phone, string name)
        {
            BlocksPage blocks = await OpenBlocksTab(phone);
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(blocks, name)));
            SubBlocksPage page = await phone.WaitForScreen<SubBlocksPage>();
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.BlockGroups.Any() && !viewModel.IsRefreshing);
            return page;
        }

        private static async Task TypeAndWait(Phone phone, SubBlocksViewModel viewModel, Entry entry, string text)
        {
            await phone.Run(() => entry.Text = text);
            await phone.WaitUntil(() => !viewModel.IsRefreshing);
        }

        private static async Task<T> Get<T>(string address)
        {
            using (var client = new HttpClient())
            {
                return JsonConvert.DeserializeObject<T>(await client.GetStringAsync(address));
            }
        }
    }
}
