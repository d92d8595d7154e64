/*
 * Drives the app on a test phone through the Разделы tab and checks each screen against what the
 * portal API server answers, fetched directly with AppFixture.AskPortalAsync or HttpClient.
 * Navigation is layered: OpenBlocksTab waits until the blocks have loaded, and OpenSubBlocks and
 * OpenBlock build on it by tapping a row by its text and waiting for the next page's view model to
 * settle. Reads and writes of views go through phone.Run. Several tests change the static
 * Connectivity.NetworkAccess or HttpClient.DefaultProxy, which later tests share, so each restores
 * them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using PhonePlatform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// Browsing from the Разделы tab: blocks, sub-blocks, categories, a block's documents, and
    /// subscribing on the way; offline too.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class BrowsingTests
    {
        /// <summary>
        /// The text tapped to open this block's sub-blocks, and also the name the sub-blocks page
        /// is expected to store on its subscription.
        /// </summary>
        private const string Foiv = "Федеральные органы исполнительной власти";
        /// <summary>
        /// Query prefix for a block's documents: the block code is appended, then further
        /// parameters joined with "&amp;", such as "fns&amp;Category=..." or a date range built by
        /// Range.
        /// </summary>
        private const string Documents = "http://docs-test.example/api/documents/?Block=";

        private readonly AppFixture _app;

        public BrowsingTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task BlocksTabShowsBlocksWithTheirFirstTwoChildrenAndOpensTheTappedOne()
        {
            using Phone phone = await _app.StartAppAsync();
            // OpenBlocksTab returns only after the blocks have arrived and refreshing has stopped,
            // so the rows read next are complete.
            BlocksPage page = await OpenBlocksTab(phone);

            // Expected rows in screen order. A block with children gives its own name and then
            // name and description of its first two children; a childless block gives its own name
            // and description. For a parent with children A, B and C the rows are parent, A.Name,
            // A.Description, B.Name, B.Description.
            var rows = new List<string>();
            foreach (Block block in await AppFixture.AskPortalAsync<List<Block>>("http://docs-portal.example/api/publicblocks/"))
            {
                if (block.IsHasChildren)
                {
                    rows.Add(block.Name);
                }
                foreach (Block shown in block.IsHasChildren ? block.Items.Take(2) : new[] { block })
                {
                    rows.AddRange(new[] { shown.Name, shown.Description });
                }
            }
            Assert.Equal(rows, await Texts<CollectionView>(phone, page));
            // Prepend adds each top block ahead of its children, so top blocks and the children
            // listed under them both have their images checked.
            await AssertImages(((BlocksViewModel)page.BindingContext).Blocks.SelectMany(block => block.Items.Prepend(block)));

            // A child opens its documents, titled with its name in capitals.
            await TapText(phone, page, "Государственная Дума Федерального Собрания Российской Федерации");
            BlockPage documents = await phone.WaitForScreen<BlockPage>();
            // The tapped child is identified by the block code the new page searches with, not by
            // its title.
            Assert.Equal("state_duma", ((BlockViewModel)documents.BindingContext).SearchObject.Block);
            Assert.Equal("ГОСУДАРСТВЕННАЯ ДУМА ФЕДЕРАЛЬНОГО СОБРАНИЯ РОССИЙСКОЙ ФЕДЕРАЦИИ", (await phone.Run(() => phone.Texts(documents)))[0]);

            // A block of agencies opens its sub-blocks.
            await phone.Back();
            // Waiting for BlocksPage after Back makes sure the page is on screen again before the
            // next row is tapped on it.
            await phone.WaitForScreen<BlocksPage>();
            await TapText(phone, page, Foiv);
            var subBlocks = (SubBlocksViewModel)(await phone.WaitForScreen<SubBlocksPage>()).BindingContext;
            // The parent code and the title in capitals are asserted together as one tuple.
            Assert.Equal(("federal_authorities", "ФЕДЕРАЛЬНЫЕ ОРГАНЫ ИСПОЛНИТЕЛЬНОЙ ВЛАСТИ"), (subBlocks.ParentBlock.Code, subBlocks.Title));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BlocksTabStartedOfflineFetchesTheBlocksOnPullOrOnTheUwpRefreshButton()
        {
            // The same flow runs on two platforms: Android refreshes by pulling, while UWP with
            // the Desktop idiom is expected to show a single refresh toolbar item.
            foreach (string platform in new[] { Device.Android, Device.UWP })
            {
                // Set before the app starts, so the first load of the blocks tab already sees no
                // network.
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
                    // The offline load has to finish before the empty list is asserted; otherwise
                    // an emptiness check could pass before any load ran.
                    await phone.WaitUntil(() => !viewModel.IsRefreshing);
                    Assert.Empty(viewModel.Blocks);

                    // Network comes back before the refresh, so the fetch it triggers goes online.
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                    if (platform == Device.UWP)
                    {
                        ToolbarItem refresh = Assert.Single(page.ToolbarItems);
                        Assert.Equal("Обновить", refresh.Text);
                        await phone.Press(refresh);
                    }
                    else
                    {
                        await Pull(phone, page);
                    }
                    // Eight is the number of top blocks the portal API server serves, the same
                    // count the offline test expects from its cache.
                    await phone.WaitUntil(() => viewModel.Blocks.Count == 8 && !viewModel.IsRefreshing);
                    Assert.NotNull(await phone.Run(() => phone.FindByText(page, "Президент Российской Федерации")));
                    Assert.Empty(phone.Crashes);
                }
                finally
                {
                    // Restored on every iteration and on failure, because NetworkAccess is static
                    // and read by the next platform's run and by later tests.
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                }
            }
        }

        [Fact]
        public async Task SubBlocksAreGroupedBySectionFilteredByNameAndOpenCategoriesOrDocuments()
        {
            using Phone phone = await _app.StartAppAsync();
            // OpenSubBlocks returns once BlockGroups has content and refreshing has stopped.
            SubBlocksPage page = await OpenSubBlocks(phone, Foiv);
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page));

            // Expected texts in screen order, each group header followed by its sub-blocks' short
            // names.
            string[] all =
            {
                "Министерства", "Минфин России", "Минтранс России", "Минздрав России", "Минюст России",
                "Федеральные службы", "ФНС России", "Росстат", "Роспотребнадзор",
                "Федеральные агентства", "Росимущество", "Росархив",
                "Остальные", "Банк России", "Социальный фонд России"
            };
            Assert.Equal(all, await phone.Run(() => phone.Texts(list)));
            // Flattening the groups checks the image of every sub-block shown.
            await AssertImages(viewModel.BlockGroups.SelectMany(group => group));
            // The arrow only on sub-blocks with categories.
            Assert.Equal(new[] { "Минфин России", "Минздрав России", "ФНС России" }, await phone.Run(() => viewModel.BlockGroups.SelectMany(group => group)
                .Where(block => phone.Find<Image>(phone.FindByContext(list, block)) != null).Select(block => block.ShortName).ToList()));

            // The name search as typed; a name that matches nothing shows nothing, and correcting
            // it shows the matches again.
            foreach ((string typed, string[] shown) in new[] { ("мин", all.Take(5).ToArray()), ("минx", new string[0]), ("", all) })
            {
                // Setting Entry.Text is how typing is done here, one whole value per step, and the
                // list is checked after each filter run.
                await phone.Run(() => phone.Find<Entry>(page).Text = typed);
                // The filter is expected to refresh the list, so the texts are read only after
                // refreshing has stopped.
                await phone.WaitUntil(() => !viewModel.IsRefreshing);
                // "мин" keeps the first five entries: the Министерства header and its four
                // ministries, matched regardless of case. "минx" matches nothing, and clearing the
                // text brings back every entry.
                Assert.Equal(shown, await phone.Run(() => phone.Texts(list)));
            }

            // A sub-block without categories opens its documents directly, while one with
            // categories (checked next) opens CategoriesPage.
            await TapText(phone, list, "Минтранс России");
            var documents = (BlockViewModel)(await phone.WaitForScreen<BlockPage>()).BindingContext;
            Assert.Equal(("mintrans", "МИНИСТЕРСТВО ТРАНСПОРТА РОССИЙСКОЙ ФЕДЕРАЦИИ"), (documents.SearchObject.Block, documents.Title));
            await phone.Back();
            // Wait for the sub-blocks page to be back before tapping its next row.
            await phone.WaitForScreen<SubBlocksPage>();
            await TapText(phone, list, "Минфин России");
            var categories = (CategoriesViewModel)(await phone.WaitForScreen<CategoriesPage>()).BindingContext;
            Assert.Equal(("minfin", "МИНИСТЕРСТВО ФИНАНСОВ РОССИЙСКОЙ ФЕДЕРАЦИИ"), (categories.ParentBlock.Code, categories.Title));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SubBlocksPageSubscribesAndUnsubscribesTheParent()
        {
            using Phone phone = await _app.StartAppAsync();
            SubBlocksPage page = await OpenSubBlocks(phone, Foiv);
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            // A fresh data folder has no subscriptions, so the page starts in the unsubscribed
            // state.
            Assert.Equal("Подписаться", viewModel.SubscriptionText);

            // The first Image on the page is the subscribe bell; each tap toggles the
            // subscription.
            await phone.Tap(await phone.Run(() => phone.Find<Image>(page)));
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Отписаться");
            Assert.Equal(new string(IconsHelper.NotificationIcon), viewModel.SubscriptionIconFontSource.Glyph);
            // A new repository reads the same database the app writes, so the saved subscription
            // can be checked directly.
            Subscription subscription = Assert.Single(await new SubscriptionRepository().GetItemsAsync());
            // A block subscription has no category code, and its name is the block's name as shown
            // on the tab.
            Assert.Equal(("federal_authorities", null, Foiv), (subscription.BlockCode, subscription.CategoryCode, subscription.Name));
            // Topic registration is waited for and not asserted at once, because it can finish
            // after the text has changed.
            await phone.WaitUntil(() => phone.SubscribedTopics.Contains("federal_authorities_"));

            await phone.Tap(await phone.Run(() => phone.Find<Image>(page)));
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Подписаться");
            Assert.Equal(new string(IconsHelper.NoneNotificationIcon), viewModel.SubscriptionIconFontSource.Glyph);
            Assert.Empty(await new SubscriptionRepository().GetItemsAsync());
            // Unsubscribing is expected to leave no registered topics at all.
            await phone.WaitUntil(() => !phone.SubscribedTopics.Any());
        }

        [Fact]
        public async Task CategoriesListAllDocumentsFirstOpenACategoryAndSubscribeTheBlock()
        {
            using Phone phone = await _app.StartAppAsync();
            // The categories come from the portal API server, so the expected list follows
            // whatever it serves for "fns".
            List<Category> categories = await AppFixture.AskPortalAsync<List<Category>>("http://docs-portal.example/api/categories/?block=fns");
            // A subscription to one of the block's categories is not the block's own.
            var subscriptions = new SubscriptionRepository();
            // Seeded before the app opens the page, so the page sees a category subscription of
            // this block and must still show the block as unsubscribed.
            var categorySubscription = new Subscription { BlockCode = "fns", CategoryCode = categories[0].Code, Name = "ФНС - " + categories[0].Name };
            await subscriptions.AddItemAsync(categorySubscription);
            SubBlocksPage subBlocks = await OpenSubBlocks(phone, Foiv);
            await TapText(phone, subBlocks, "ФНС России");
            CategoriesPage page = await phone.WaitForScreen<CategoriesPage>();
            var viewModel = (CategoriesViewModel)page.BindingContext;
            // More than one entry means the served categories have arrived behind the first entry.
            await phone.WaitUntil(() => viewModel.Categories.Count > 1 && !viewModel.IsBusy);

            // The app puts a "Все документы" entry ahead of the served categories, in their served
            // order.
            Assert.Equal(new[] { "Все документы" }.Concat(categories.Select(category => category.Name)), await Texts<ListView>(phone, page));
            Assert.Equal("Подписаться", viewModel.SubscriptionText);

            // Subscribing the block; a second tap while the first is still saving is ignored.
            Image bell = await phone.Run(() => phone.Find<Image>(page));
            // The two taps are started together, so the second arrives while the first is still
            // saving; exactly one new subscription is expected.
            await Task.WhenAll(phone.Tap(bell), phone.Tap(bell));
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Отписаться" && !viewModel.IsBusy);
            // The seeded category subscription is excluded by Id, leaving the single subscription
            // the bell created.
            Subscription subscription = Assert.Single(await subscriptions.GetItemsAsync(), s => s.Id != categorySubscription.Id);
            // The block subscription's name is the block's full name in capitals, unlike the
            // sub-blocks page, which stores the name as shown.
            Assert.Equal(("fns", null, "ФЕДЕРАЛЬНАЯ НАЛОГОВАЯ СЛУЖБА"), (subscription.BlockCode, subscription.CategoryCode, subscription.Name));
            Assert.Equal(new string(IconsHelper.NotificationIcon), viewModel.SubscriptionIconFontSource.Glyph);
            await phone.Tap(bell);
            await phone.WaitUntil(() => viewModel.SubscriptionText == "Подписаться" && !viewModel.IsBusy);
            // Unsubscribing the block removes only the block's own subscription; the seeded
            // category subscription stays.
            Assert.Equal(categorySubscription.Id, Assert.Single(await subscriptions.GetItemsAsync()).Id);

            Category second = categories[1];
            // The category is selected through the view model's own item, looked up by code, since
            // selection goes by item rather than text.
            await phone.Select(await phone.Run(() => phone.Find<ListView>(page)), viewModel.Categories.Single(category => category.Code == second.Code));
            var block = (BlockViewModel)(await phone.WaitForScreen<BlockPage>()).BindingContext;
            Assert.Equal(("fns", second.Code), (block.SearchObject.Block, block.SearchObject.Category));
            // The title joins block name and category name with " - " and puts it in capitals with
            // the invariant culture.
            Assert.Equal(("ФЕДЕРАЛЬНАЯ НАЛОГОВАЯ СЛУЖБА - " + second.Name).ToUpperInvariant(), block.Title);
            // Wait until the search has reported a count and stopped refreshing before comparing
            // documents.
            await phone.WaitUntil(() => block.SearchedDocumentsText != "" && !block.IsRefreshing);
            // The same query the app should make, so both lists come back in the same order.
            DocumentList expected = await AppFixture.AskPortalAsync<DocumentList>(Documents + "fns&Category=" + second.Code);
            Assert.Equal(expected.Items.Select(document => document.EoNumber), block.Documents.Select(document => document.EoNumber));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BlockPageListsTheBlocksDocumentsForEachPeriodChosen()
        {
            using Phone phone = await _app.StartAppAsync();
            // OpenBlock returns once the first search has reported a count and stopped refreshing.
            BlockPage page = await OpenBlock(phone, "Правительство Российской Федерации");
            var viewModel = (BlockViewModel)page.BindingContext;

            DateTime today = DateTime.Today;
            // .NET numbers Sunday as 0, so it becomes 7 to give a week that starts on Monday. On a
            // Wednesday (3), monday is today minus 2 days and sunday today plus 4; on a Sunday,
            // monday is today minus 6 and sunday is today.
            int dayOfWeek = today.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)today.DayOfWeek;
            DateTime monday = today.AddDays(1 - dayOfWeek), sunday = today.AddDays(7 - dayOfWeek);
            // The month runs from day 1 to the day before the next month's first: on the 17th,
            // first is today minus 16 days, and last is the 30th in a 30-day month.
            DateTime first = today.AddDays(1 - today.Day), last = first.AddMonths(1).AddDays(-1);
            // MonthGenitiveNames is zero-based, hence Month - 1; the genitive form is what follows
            // a day number in Russian.
            string month = System.Globalization.CultureInfo.GetCultureInfo("ru-RU").DateTimeFormat.MonthGenitiveNames[today.Month - 1];
            // Each period pairs the picker's text with the query it should add; "Все" adds no date
            // range.
            var periods = new (string Name, string Query)[]
            {
                ("Все", ""),
                ($"Сегодня, {today:dd}\u202f{month}\u202f{today:yyyy}г.", Range(today, today)),
                ($"Неделя, {monday:dd.MM.yyyy} - {sunday:dd.MM.yyyy}", Range(monday, sunday)),
                ($"Месяц, {first:dd.MM.yyyy} - {last:dd.MM.yyyy}", Range(first, last))
            };
            Assert.Equal(periods.Select(period => period.Name), viewModel.SearchTypes.Select(type => type.Name));
            // "Все" is chosen first; each choice queries again.
            for (int i = periods.Length - 1; i >= 0; i--)
            {
                // Setting SelectedIndex stands in for picking in the picker and starts a new
                // query.
                await phone.Run(() => phone.Find<Picker>(page).SelectedIndex = i);
                await phone.WaitUntil(() => !viewModel.IsRefreshing);
                DocumentList expected = await AppFixture.AskPortalAsync<DocumentList>(Documents + "government" + periods[i].Query);
                // The check needs a non-empty result for every period, or the list comparison
                // would prove nothing.
                Assert.True(expected.ItemsTotalCount > 0);
                Assert.Equal("Найдено документов: " + expected.ItemsTotalCount, viewModel.SearchedDocumentsText);
                Assert.Equal(expected.Items.Select(document => document.EoNumber), viewModel.Documents.Select(document => document.EoNumber));
            }
            // After the loop the list holds the "Все" results, so the top row is the first of
            // those.
            Document top = viewModel.Documents[0];
            // A row shows title, publish date as dd.MM.yyyy, and number, in that order.
            Assert.Equal(new[] { top.TextTitle, top.PublishDateShort.Value.ToString("dd.MM.yyyy"), top.EoNumber },
                await phone.Run(() => phone.Texts(phone.FindByContext(phone.Find<CollectionView>(page), top))));

            // A period without documents shows none.
            await phone.Back();
            // This block is expected to have no documents for today, so index 1 (Сегодня) gives an
            // empty result.
            page = await OpenBlock(phone, "Международные договоры Российской Федерации");
            viewModel = (BlockViewModel)page.BindingContext;
            await phone.Run(() => phone.Find<Picker>(page).SelectedIndex = 1);
            await phone.WaitUntil(() => !viewModel.IsRefreshing);
            Assert.Equal("Найдено документов: 0", viewModel.SearchedDocumentsText);
            Assert.Empty(await Texts<CollectionView>(phone, page));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BlockPageAddsTheNextThirtyBelowWhenTheEndIsReached()
        {
            using Phone phone = await _app.StartAppAsync();
            // The one block with more than 30 documents opens from the Home tab's daily list.
            var home = (HomePage)phone.Screen;
            // The daily list has to be filled before its row can be found by text.
            await phone.WaitUntil(() => ((HomeViewModel)home.BindingContext).DailyBlocks.Any());
            await TapText(phone, home, "ФОИВ");
            BlockPage page = await phone.WaitForScreen<BlockPage>();
            var viewModel = (BlockViewModel)page.BindingContext;
            // Selecting "Все" is only possible once the picker has a selection and the first
            // search has finished.
            await phone.WaitUntil(() => viewModel.SelectedSearchType != null && !viewModel.IsRefreshing);
            await phone.Run(() => phone.Find<Picker>(page).SelectedIndex = 0);
            await phone.WaitUntil(() => !viewModel.IsRefreshing);
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page));
            // The first page holds 30 documents.
            Assert.Equal(30, viewModel.Documents.Count);

            // A page size of 60 fetches every document at once. Between 31 and 59 means there are
            // exactly two pages of 30: with 45, the first page has 30 and the second 15.
            List<string> all = (await AppFixture.AskPortalAsync<DocumentList>(Documents + "federal_authorities&PageSize=60")).Items.Select(document => document.EoNumber).ToList();
            Assert.InRange(all.Count, 31, 59);
            Assert.Equal("Найдено документов: " + all.Count, viewModel.SearchedDocumentsText);
            // A next page that fails to load is asked for again at the next end.
            IWebProxy online = AppFixture.FailRequests(uri => uri.Query.Contains("&Index=2&"));
            try
            {
                // Raising the event as the list would when its end comes near; the failed load has
                // to leave the first 30 untouched.
                await phone.Run(() => list.SendRemainingItemsThresholdReached());
                await phone.WaitUntil(() => !viewModel.IsAppend);
                Assert.Equal(all.Take(30), viewModel.Documents.Select(document => document.EoNumber));
            }
            finally
            {
                // Restored before the loop so that the retry of page 2 can succeed.
                HttpClient.DefaultProxy = online;
            }
            // Reaching the end twice quickly loads the next page once; the end of the last page
            // loads nothing more.
            for (int end = 0; end < 2; end++)
            {
                await phone.Run(() =>
                {
                    list.SendRemainingItemsThresholdReached();
                    list.SendRemainingItemsThresholdReached();
                });
                await phone.WaitUntil(() => !viewModel.IsAppend);
                Assert.Equal(all, viewModel.Documents.Select(document => document.EoNumber));
                // Counting rows on screen as well shows that the added documents reach the list,
                // not just the view model.
                Assert.Equal(all.Count, await phone.Run(() => phone.Rows(list).Count));
            }
        }

        [Fact]
        public async Task BlockPageMarksFavouritesAndFreshDocumentsSubscribesAndOpensADocument()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p =>
            {
                // The Desktop idiom on UWP is expected to put the subscribe button in the toolbar,
                // which this test presses.
                p.RuntimePlatform = Device.UWP;
                p.Idiom = TargetIdiom.Desktop;
            });
            // The expected order of the block's first page, fetched before the app opens the
            // block.
            List<Document> documents = (await AppFixture.AskPortalAsync<DocumentList>(Documents + "president")).Items;
            // Saved before the block opens, so the page can mark this document's row when it first
            // shows.
            await new FavoriteRepository().AddItemAsync(new Favorite { DocumentNumber = documents[2].EoNumber, DocumentName = "Избранный" });
            BlockPage page = await OpenBlock(phone, "Президент Российской Федерации");
            var viewModel = (BlockViewModel)page.BindingContext;
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page));
            // Only the favourite's row is expected to carry an Image.
            Assert.Equal(new[] { documents[2].EoNumber }, await phone.Run(() =>
                viewModel.Documents.Where(document => phone.Find<Image>(phone.FindByContext(list, document)) != null).Select(document => document.EoNumber).ToList()));

            // Subscribing through the toolbar.
            ToolbarItem bell = page.ToolbarItems[0];
            Assert.Equal("Подписаться", bell.Text);
            await phone.Press(bell);
            // Waiting for IsBusy to clear as well means the subscription has been saved before the
            // repository is read.
            await phone.WaitUntil(() => bell.Text == "Отписаться" && !viewModel.IsBusy);
            var subscriptions = new SubscriptionRepository();
            Subscription subscription = Assert.Single(await subscriptions.GetItemsAsync());
            Assert.Equal(("president", null, "ПРЕЗИДЕНТ РОССИЙСКОЙ ФЕДЕРАЦИИ"), (subscription.BlockCode, subscription.CategoryCode, subscription.Name));
            await phone.WaitUntil(() => phone.SubscribedTopics.Contains("president_"));

            // Two fresh documents arrive; the next opening resets the count and marks them new
            // once.
            string[] fresh = { documents[0].EoNumber, documents[3].EoNumber };
            // Stands in for a notification about two new documents in this block, with no
            // category.
            await phone.Push("president", null, DateTime.Now, fresh);
            Assert.Equal(2, (await subscriptions.GetItemsAsync()).Single().FreshDocumentsCount);
            await phone.Back();
            // Opening the block again is what resets the fresh count and marks the fresh documents
            // new.
            page = await OpenBlock(phone, "Президент Российской Федерации");
            viewModel = (BlockViewModel)page.BindingContext;
            Assert.Equal(fresh, viewModel.Documents.Where(document => document.IsNew).Select(document => document.EoNumber));
            // The "Новый" label shows once for each fresh document.
            Assert.Equal(2, (await Texts<CollectionView>(phone, page)).Count(text => text == "Новый"));
            Assert.Equal(0, (await subscriptions.GetItemsAsync()).Single().FreshDocumentsCount);
            // Every stored document of the subscription is marked viewed once the block has been
            // opened.
            Assert.All(await new SubscriptionDocumentsRepository().GetItemsAsync(subscription.Id), document => Assert.True(document.Viewed));

            // A document opens on its page; coming back shows nothing new any more.
            Document shown = viewModel.Documents[1];
            // Selecting the second document opens it on its own page.
            await phone.Select(await phone.Run(() => phone.Find<CollectionView>(page)), shown);
            DocumentPage opened = await phone.WaitForScreen<DocumentPage>();
            Assert.Equal(documents[1].EoNumber, ((DocumentViewModel)opened.BindingContext).Number);
            await phone.Back();
            // Coming back reloads the list; the shown instance no longer being in it proves the
            // documents are new objects, so the IsNew check below reads the reloaded state.
            await phone.WaitUntil(() => viewModel.Documents.Count == documents.Count && !viewModel.Documents.Contains(shown) && !viewModel.IsRefreshing);
            Assert.False(await phone.Run(() => viewModel.Documents.Any(document => document.IsNew)));

            // Pressing the toolbar button again unsubscribes.
            await phone.Press(page.ToolbarItems[0]);
            await phone.WaitUntil(() => page.ToolbarItems[0].Text == "Подписаться" && !viewModel.IsBusy);
            Assert.Empty(await subscriptions.GetItemsAsync());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task OfflineTheListsComeFromTheCachesOrAreEmptyWithoutARequest()
        {
            using Phone phone = await _app.StartAppAsync();
            // Opening the sub-blocks online first fills the cache the offline part reads from.
            SubBlocksPage subBlocks = await OpenSubBlocks(phone, Foiv);
            IReadOnlyList<string> fetched = await Texts<CollectionView>(phone, subBlocks);
            await phone.Back();
            BlocksPage blocks = await phone.WaitForScreen<BlocksPage>();

            // Any request now goes to a proxy that only counts connections.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which LocalEndpoint then holds.
            proxy.Start();
            // Incremented from the accept loop on another thread, hence Interlocked.
            int requests = 0;
            // Each accepted connection is counted and closed at once. The loop stops only when
            // proxy.Stop in the finally block makes the pending accept throw, ending this
            // discarded task.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    using TcpClient client = await proxy.AcceptTcpClientAsync();
                    Interlocked.Increment(ref requests);
                }
            });
            IWebProxy online = HttpClient.DefaultProxy;
            // Every HttpClient request now opens a connection to the counting listener, so any
            // request the app makes raises the count.
            HttpClient.DefaultProxy = new WebProxy("http://" + proxy.LocalEndpoint);
            // With no network the app is expected not to try at all, which the request count
            // checks at the end.
            Connectivity.NetworkAccess = NetworkAccess.None;
            try
            {
                var blocksViewModel = (BlocksViewModel)blocks.BindingContext;
                await Pull(phone, blocks);
                await phone.WaitUntil(() => !blocksViewModel.IsRefreshing);
                // The blocks come from the cache filled at start, the same eight served online.
                Assert.Equal(8, blocksViewModel.Blocks.Count);

                // Sub-blocks fetched before come from the cache; categories are only "Все
                // документы"; a block's documents are none.
                subBlocks = await OpenSubBlocks(phone, Foiv);
                // The cached sub-blocks match the texts read online before.
                Assert.Equal(fetched, await Texts<CollectionView>(phone, subBlocks));
                await TapText(phone, subBlocks, "Минфин России");
                CategoriesPage categories = await phone.WaitForScreen<CategoriesPage>();
                var categoriesViewModel = (CategoriesViewModel)categories.BindingContext;
                await phone.WaitUntil(() => categoriesViewModel.Categories.Any() && !categoriesViewModel.IsBusy);
                Assert.Equal(new[] { "Все документы" }, await Texts<ListView>(phone, categories));
                // The only entry is "Все документы", which opens the block's documents.
                await phone.Select(await phone.Run(() => phone.Find<ListView>(categories)), categoriesViewModel.Categories[0]);
                var documents = (BlockViewModel)(await phone.WaitForScreen<BlockPage>()).BindingContext;
                await phone.WaitUntil(() => documents.SearchedDocumentsText != "" && !documents.IsRefreshing);
                Assert.Equal("Найдено документов: 0", documents.SearchedDocumentsText);
                Assert.Empty(documents.Documents);

                // Sub-blocks never fetched are none; the subjects' page has the name search too.
                await phone.GoTo("//blocks");
                await TapText(phone, blocks, "Органы государственной власти субъектов Российской Федерации");
                SubBlocksPage subjectsPage = await phone.WaitForScreen<SubBlocksPage>();
                var subjects = (SubBlocksViewModel)subjectsPage.BindingContext;
                // SubscriptionText being set shows the page has finished loading, since
                // BlockGroups stays empty here and cannot be waited on.
                await phone.WaitUntil(() => subjects.SubscriptionText != "" && !subjects.IsRefreshing);
                Assert.Empty(subjects.BlockGroups);
                Assert.NotNull(await phone.Run(() => phone.Find<Entry>(subjectsPage)));
                // No connection reached the listener during the whole offline part.
                Assert.Equal(0, requests);
                Assert.Empty(phone.Crashes);
            }
            finally
            {
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                HttpClient.DefaultProxy = online;
                proxy.Stop();
            }
        }

        /// <summary>
        /// Opens the blocks tab and returns once its list has loaded and refreshing has stopped.
        /// </summary>
        private static async Task<BlocksPage> OpenBlocksTab(Phone phone)
        {
            await phone.GoTo("//blocks");
            BlocksPage page = await phone.WaitForScreen<BlocksPage>();
            var viewModel = (BlocksViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.Blocks.Any() && !viewModel.IsRefreshing);
            return page;
        }

        /// <summary>
        /// Taps the named row on the blocks tab and returns once the sub-block groups have loaded.
        /// </summary>
        private static async Task<SubBlocksPage> OpenSubBlocks(Phone phone, string name)
        {
            await TapText(phone, await OpenBlocksTab(phone), name);
            SubBlocksPage page = await phone.WaitForScreen<SubBlocksPage>();
            var viewModel = (SubBlocksViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.BlockGroups.Any() && !viewModel.IsRefreshing);
            return page;
        }

        /// <summary>
        /// Taps the named row on the blocks tab and returns once the first document search has
        /// finished.
        /// </summary>
        private static async Task<BlockPage> OpenBlock(Phone phone, string name)
        {
            await TapText(phone, await OpenBlocksTab(phone), name);
            BlockPage page = await phone.WaitForScreen<BlockPage>();
            var viewModel = (BlockViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.SearchedDocumentsText != "" && !viewModel.IsRefreshing);
            return page;
        }

        /// <summary>
        /// Each block with an ImageId holds the file that the stand-in serves under that id.
        /// </summary>
        private static async Task AssertImages(IEnumerable<Block> blocks)
        {
            using var client = new HttpClient();
            foreach (Block block in blocks.Where(block => block.ImageId != null))
            {
                // Image is expected to hold exactly the text the server returns for the ImageId,
                // compared as a string.
                Assert.Equal(await client.GetStringAsync("http://docs-portal.example/File/Index/" + block.ImageId), block.Image);
            }
        }

        private static async Task TapText(Phone phone, Element root, string text)
        {
            // Waits until the text is found under root, then taps it; the cast is there because
            // Tap takes a View.
            await phone.Tap(await phone.WaitFor(() => (View)phone.FindByText(root, text)));
        }

        private static Task<IReadOnlyList<string>> Texts<T>(Phone phone, Element root) where T : Element
        {
            // Texts of the first element of type T under root, read through phone.Run.
            return phone.Run(() => phone.Texts(phone.Find<T>(root)));
        }

        /// <summary>
        /// Pull-to-refresh on the page's RefreshView.
        /// </summary>
        private static Task Pull(Phone phone, Page page)
        {
            // Setting IsRefreshing to true on the RefreshView triggers its refresh the way a pull
            // does.
            return phone.Run(() => phone.Find<RefreshView>(page).IsRefreshing = true);
        }

        private static string Range(DateTime from, DateTime to)
        {
            // Both dates use dd.MM.yyyy, and each part begins with "&" so it follows the block
            // code in the query.
            return $"&PublishDateFrom={from:dd.MM.yyyy}&PublishDateTo={to:dd.MM.yyyy}";
        }

        /// <summary>
        /// Holds the two fields of the document list response that the tests compare: the page's
        /// items and the total count.
        /// </summary>
        private sealed class DocumentList
        {
            public List<Document> Items { get; set; }

            public int ItemsTotalCount { get; set; }
        }
    }
}
