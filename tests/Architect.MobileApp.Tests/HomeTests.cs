/*
 * Exercises the Home tab on a simulated Phone: the period tabs, the subscriptions tab with its
 * counts and bells, the fresh-documents badge on the home shell section and on the subscriptions
 * header, fetching new documents by push and by timer, push topics and the clean-up at start.
 * Tests that need stored data use StartWithAsync. Its setUp runs before the app starts, sets the
 * notifications preference and writes subscriptions with their document rows, blocking until they
 * are saved. Assertions check view models and the repositories directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Architect.MobileApp.Controls;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using Newtonsoft.Json.Linq;
using PhonePlatform;
using Telerik.XamarinForms.Primitives;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The Home tab: period lists, the subscriptions list, the fresh-documents badge, new
    /// documents for subscriptions, push topics and the start-up clean-up.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class HomeTests
    {
        /// <summary>
        /// Collection-wide fixture that starts each test's app.
        /// </summary>
        private readonly AppFixture _app;

        public HomeTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task PeriodTabsListBlocksLoadOnceRefreshAndOpenTheBlockOnTheirPeriod()
        {
            using Phone phone = await _app.StartAppAsync();
            var home = (HomePage)phone.Screen;
            var vm = (HomeViewModel)home.BindingContext;
            // Waits for both the weekly and the monthly lists, since the weekly refresh flag alone
            // says nothing about the monthly one.
            await phone.WaitUntil(() => vm.WeeklyBlocks.Any() && !vm.IsRefreshingWeeklyBlocks && vm.MonthlyBlocks.Any());

            Dictionary<string, int> week;
            using (var client = new HttpClient())
            {
                // Expected counts come from the portal's weekly statistics, keyed by block code.
                week = JArray.Parse(await client.GetStringAsync("http://docs-portal.example/api/blockstatistics/weekly"))
                    .ToDictionary(s => (string)s["Block"], s => (int)s["DocumentsCount"]);
            }
            ExtensionBlock assembly = vm.WeeklyBlocks.Single(b => b.Block.Code == "federal_assembly");
            Assert.Equal(2, assembly.Items.Count);
            // federal_assembly is a group of two children. Each child's count matches the
            // statistics, or 0 when its code is absent, and the group's count is their sum.
            Assert.All(assembly.Items, child => Assert.Equal(week.GetValueOrDefault(child.Block.Code), child.DocumentsCount));
            Assert.Equal(assembly.Items.Sum(child => child.DocumentsCount), assembly.DocumentsCount);
            Assert.Equal(week["president"], vm.WeeklyBlocks.Single(b => b.Block.Code == "president").DocumentsCount);

            // Headers: captions, the bar under the selected one only, no badge while nothing is fresh.
            RadTabView tabs = phone.Find<RadTabView>(home);
            // Tab captions are read on the UI thread, in tab order.
            Assert.Equal(new[] { "СЕГОДНЯ", "НЕДЕЛЯ", "МЕСЯЦ", "ПОДПИСКИ" }, await phone.Run(() => tabs.Items.Select(t => t.Header.Text).ToList()));
            // Only the selected tab's header holds a BoxView, and at start that tab is the first.
            Assert.Equal(new[] { "СЕГОДНЯ" }, await phone.Run(() => tabs.Items.Where(t => phone.Find<BoxView>(t.Header) != null).Select(t => t.Header.Text).ToList()));
            // The subscriptions header shows no Frame badge while nothing is fresh.
            Assert.Null(await phone.Run(() => phone.Find<Frame>(tabs.Items[3].Header)));

            // Portrait splits the title; landscape keeps it on one line.
            Assert.Equal("ОФИЦИАЛЬНОЕ ОПУБЛИКОВАНИЕ" + Environment.NewLine + "ПРАВОВЫХ АКТОВ", vm.Title);
            await phone.SetScreenSize(new Size(640, 360));
            Assert.Equal("ОФИЦИАЛЬНОЕ ОПУБЛИКОВАНИЕ ПРАВОВЫХ АКТОВ", vm.Title);
            await phone.SetScreenSize(new Size(360, 640));

            // Coming back to a filled list does not reload it; pull-to-refresh does.
            ExtensionBlock first = vm.WeeklyBlocks[0];
            await phone.GoTo("//search");
            await phone.GoTo("//home");
            await phone.WaitForScreen<HomePage>();
            await Task.Delay(300);
            // The first weekly block is the same object after leaving and returning, so coming
            // back does not reload the list.
            Assert.Same(first, vm.WeeklyBlocks[0]);
            RefreshView weeklyRefresh = await phone.Run(() => (RefreshView)tabs.Items[1].Content);
            // Setting IsRefreshing on the RefreshView starts the weekly reload, which replaces the
            // block objects.
            await phone.Run(() => weeklyRefresh.IsRefreshing = true);
            await phone.WaitUntil(() => !vm.IsRefreshingWeeklyBlocks && vm.WeeklyBlocks[0] != first);

            // On НЕДЕЛЯ, tapping a block opens its BlockPage on the week.
            await phone.Tap(await phone.Run(() => phone.Find<Label>(tabs.Items[1].Header)));
            // The week tab is selected first, then its "Президент" row is awaited inside that
            // tab's content.
            View row = await phone.WaitFor(() => (View)phone.FindByText(tabs.Items[1].Content, "Президент"));
            await phone.Tap(row);
            BlockPage block = await phone.WaitForScreen<BlockPage>();
            var blockVm = (BlockViewModel)block.BindingContext;
            // The block opens with its code, an upper-cased title and SearchTypeIndex equal to the
            // week period.
            Assert.Equal(("president", "ПРЕЗИДЕНТ РОССИЙСКОЙ ФЕДЕРАЦИИ", (int)PeriodType.Week), (blockVm.SearchObject.Block, blockVm.Title, blockVm.SearchTypeIndex));
            await phone.WaitUntil(() => blockVm.SearchedDocumentsText != "" && !blockVm.IsRefreshing);
            // The block's found count equals the portal's weekly statistic for the president
            // block.
            Assert.Equal("Найдено документов: " + week["president"], blockVm.SearchedDocumentsText);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task OnUwpTheToolbarRefreshReloadsEveryList()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p =>
            {
                p.RuntimePlatform = Device.UWP;
                // A desktop idiom on UWP gives the home page its toolbar refresh.
                p.Idiom = TargetIdiom.Desktop;
            });
            var home = (HomePage)phone.Screen;
            var vm = (HomeViewModel)home.BindingContext;
            await phone.WaitUntil(() => vm.DailyBlocks.Any() && vm.WeeklyBlocks.Any() && vm.MonthlyBlocks.Any() && !vm.IsRefreshingMonthlyBlocks);
            ExtensionBlock daily = vm.DailyBlocks[0], monthly = vm.MonthlyBlocks[0];

            // The page has exactly one toolbar item.
            ToolbarItem refresh = Assert.Single(home.ToolbarItems);
            Assert.Equal("Обновить", refresh.Text);
            await phone.Press(refresh);
            // One press replaces the daily and the monthly first blocks, showing that both lists
            // reloaded.
            await phone.WaitUntil(() => vm.DailyBlocks[0] != daily && vm.MonthlyBlocks[0] != monthly);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SubscriptionsListOpensABlockAndUnsubscribesOnlyOnYes()
        {
            using Phone phone = await StartWithAsync(true,
                (new Subscription { BlockCode = "government", CategoryCode = "resolutions", Name = "Постановления Правительства", FreshDocumentsCount = 3 }, new[] { "A1", "A2", "A3" }),
                (new Subscription { BlockCode = "president", CategoryCode = "decrees", Name = "Указы Президента" }, new[] { "B1" }));
            var home = (HomePage)phone.Screen;
            var vm = (HomeViewModel)home.BindingContext;
            RadTabView tabs = phone.Find<RadTabView>(home);
            await phone.Tap(await phone.Run(() => phone.Find<Label>(tabs.Items[3].Header)));
            // Waits until both stored subscriptions are listed and the subscriptions tab is
            // active.
            await phone.WaitUntil(() => vm.Subscriptions.Count == 2 && vm.IsSubscriptionActive);
            View list = await phone.Run(() => (View)tabs.Items[3].Content);

            // The red box only above 0.
            Assert.Equal(new[] { "Постановления Правительства", "3", "Указы Президента" }, await phone.Run(() => phone.Texts(list)));

            // Tapping the count opens the block and category under the subscription's name.
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(list, "3")));
            // Opens with the subscription's block and category, and the title is its name
            // upper-cased.
            var blockVm = (BlockViewModel)(await phone.WaitForScreen<BlockPage>()).BindingContext;
            Assert.Equal(("government", "resolutions", "ПОСТАНОВЛЕНИЯ ПРАВИТЕЛЬСТВА"), (blockVm.SearchObject.Block, blockVm.SearchObject.Category, blockVm.Title));
            await phone.Back();
            await phone.WaitForScreen<HomePage>();

            // The bell: "Нет" keeps the subscription, "Да" deletes it with its documents.
            Subscription president = vm.Subscriptions.Single(s => s.BlockCode == "president");
            // The bell is the Image inside the president subscription's row.
            Image bell = await phone.Run(() => phone.Find<Image>(phone.FindByContext(list, president)));
            // Answers supplies the reply to the next dialog, and it must be queued before the tap
            // that opens it.
            phone.Answers.Enqueue("Нет");
            await phone.Tap(bell);
            await phone.WaitUntil(() => phone.Dialogs.Count == 1);
            Assert.Equal("Отписка", phone.Dialogs[0].Title);
            // Gives a wrongly applied "Нет" time to remove the row before the count is checked.
            await Task.Delay(200);
            Assert.Equal(2, vm.Subscriptions.Count);
            phone.Answers.Enqueue("Да");
            await phone.Tap(bell);
            await phone.WaitUntil(() => vm.Subscriptions.Count == 1);
            // Only the government subscription is left in storage.
            Assert.Equal(new[] { "government" }, (await new SubscriptionRepository().GetItemsAsync()).Select(s => s.BlockCode));
            // The president subscription's document rows are deleted with it, while government's
            // three remain.
            Assert.Empty(await new SubscriptionDocumentsRepository().GetItemsAsync(president.Id));
            Assert.Equal(3, (await new SubscriptionDocumentsRepository().GetItemsAsync()).Count);
            // Topics are named block_category: the deleted one is dropped and the other is kept.
            await phone.WaitUntil(() => !phone.SubscribedTopics.Contains("president_decrees"));
            Assert.Contains("government_resolutions", phone.SubscribedTopics);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task ASubscriptionOpenedFromTheListMarksItsFreshDocumentsNewOnlyOnce()
        {
            JObject found = await AppFixture.AskPortalAsync<JObject>("http://docs-test.example/api/documents/?Block=government");
            // Items 0 and 3 of the portal's government list are stored as the subscription's fresh
            // documents.
            string[] fresh = { (string)found["Items"][0]["EoNumber"], (string)found["Items"][3]["EoNumber"] };
            using Phone phone = await StartWithAsync(true,
                (new Subscription { BlockCode = "government", Name = "Правительство Российской Федерации", FreshDocumentsCount = 2 }, fresh));
            var home = (HomePage)phone.Screen;
            RadTabView tabs = phone.Find<RadTabView>(home);
            await phone.Tap(await phone.Run(() => phone.Find<Label>(tabs.Items[3].Header)));

            // The first opening marks exactly the fresh ones; the next marks none.
            foreach (string[] marked in new[] { fresh, new string[0] })
            {
                // The database is held for a moment, so the list arrives before the subscription
                // is looked up.
                _ = new DataBaseService().DbAsyncConnection.RunInTransactionAsync(_ => Thread.Sleep(300));
                // While the unawaited transaction holds the database, the tap proceeds, so the
                // document list loads before the subscription lookup completes.
                await phone.Tap(await phone.WaitFor(() => (View)phone.FindByText(tabs.Items[3].Content, "Правительство Российской Федерации")));
                var blockVm = (BlockViewModel)(await phone.WaitForScreen<BlockPage>()).BindingContext;
                await phone.WaitUntil(() => blockVm.IsSubscribedBlock && blockVm.SearchedDocumentsText != "" && !blockVm.IsRefreshing);
                // The first pass expects exactly the two stored numbers marked new. The second
                // expects none, so opening the block once uses them up.
                Assert.Equal(marked, await phone.Run(() => blockVm.Documents.Where(d => d.IsNew).Select(d => d.EoNumber).ToList()));
                await phone.Back();
                await phone.WaitForScreen<HomePage>();
            }
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BadgeSumsFreshCountsOnTheHomeTabAndTheSubscriptionsHeader()
        {
            using Phone phone = await StartWithAsync(true,
                (new Subscription { BlockCode = "government", CategoryCode = "resolutions", Name = "Постановления", FreshDocumentsCount = 60 }, new string[0]),
                (new Subscription { BlockCode = "president", CategoryCode = "decrees", Name = "Указы", FreshDocumentsCount = 45 }, new string[0]));
            // The home tab's badge lives on the first ShellSection of the shell's current item.
            var shell = (MainPage)phone.App.MainPage;
            var home = (HomePage)phone.Screen;
            var vm = (HomeViewModel)home.BindingContext;
            ShellSection homeTab = await phone.Run(() => shell.CurrentItem.Items[0]);
            // Fresh counts of 60 and 45 sum to 105, which is above 99 and shows as "99+".
            await phone.WaitUntil(() => Badge.GetText(homeTab) == "99+");

            RadTabView tabs = phone.Find<RadTabView>(home);
            await phone.WaitUntil(() => phone.Texts(tabs.Items[3].Header).SequenceEqual(new[] { "ПОДПИСКИ", "99+" }));

            // Opening a subscription's block zeroes its count: RefreshSubscriptionsCount reloads.
            await phone.Tap(await phone.Run(() => phone.Find<Label>(tabs.Items[3].Header)));
            await phone.WaitUntil(() => vm.Subscriptions.Count == 2);
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(tabs.Items[3].Content, "Постановления")));
            await phone.WaitForScreen<BlockPage>();
            // Opening the government block zeroes its 60, leaving 45 on the home tab.
            await phone.WaitUntil(() => Badge.GetText(homeTab) == "45");
            await phone.Back();
            await phone.WaitUntil(() => phone.Texts(tabs.Items[3].Header).SequenceEqual(new[] { "ПОДПИСКИ", "45" }));

            // Deleting the last fresh one blanks both badges.
            phone.Answers.Enqueue("Да");
            Subscription president = vm.Subscriptions.Single(s => s.BlockCode == "president");
            await phone.Tap(await phone.Run(() => phone.Find<Image>(phone.FindByContext(tabs.Items[3].Content, president))));
            // Deleting the only subscription with fresh documents brings the sum to 0, so the
            // badge text is empty and the header keeps only its caption.
            await phone.WaitUntil(() => Badge.GetText(homeTab) == "");
            await phone.WaitUntil(() => phone.Texts(tabs.Items[3].Header).SequenceEqual(new[] { "ПОДПИСКИ" }));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task OnUwpTheBadgeTextReachesBadgeService()
        {
            // Collects each BadgeService change as a pair of parent position and text.
            var texts = new List<(int, string)>();
            using Phone phone = await StartWithAsync(true, p =>
                {
                    p.RuntimePlatform = Device.UWP;
                    p.Idiom = TargetIdiom.Desktop;
                },
                (new Subscription { BlockCode = "government", CategoryCode = "resolutions", Name = "Постановления", FreshDocumentsCount = 0 }, new string[0]));
            // The handler is attached on the UI thread before the push arrives.
            await phone.Run(() => DependencyService.Get<BadgeService>().TextChanged += (s, e) => texts.Add((e.ParentPosition, e.Text)));

            await phone.Push("government", "resolutions", DateTime.Now, new[] { "X1", "X2" });
            // A push with two new numbers for the zero-count subscription raises the badge text at
            // position 0 to "2".
            await phone.WaitUntil(() => texts.Contains((0, "2")));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task WithNotificationsOffTheStartAndTheTimerFetchNewDocuments()
        {
            // The stand-in's documents published since each subscription's last refresh; one is
            // stored already, and ФОИВ's take more than one page of 30.
            DateTime since = DateTime.Today.AddDays(-5);
            // 600 days back reaches far enough to collect more than one page of federal documents.
            DateTime longAgo = DateTime.Today.AddDays(-600);
            HashSet<string> government = await PublishedSinceAsync("Block=government&Category=resolutions", since);
            HashSet<string> federal = await PublishedSinceAsync("Block=federal_authorities", longAgo);
            // The checks that follow need at least two government documents and more than 30
            // federal ones.
            Assert.True(government.Count >= 2 && federal.Count > 30);
            // One government number is stored before start, so it must not count as new.
            string stored = government.First();
            // At the start ФОИВ, checked first, fails on its second page: it stores nothing and
            // keeps its refresh date; the five-minute check then fetches it all.
            IWebProxy online = AppFixture.FailRequests(uri => uri.Query.Contains("Block=federal_authorities") && uri.Query.Contains("&Index=2&"));
            // FailRequests returns the previous proxy; it is restored both after the start-up
            // check and in finally, so later tests get working requests.
            try
            {
                using Phone phone = await StartWithAsync(false,
                    (new Subscription { BlockCode = "federal_authorities", Name = "ФОИВ", LastRefreshDate = longAgo }, new string[0]),
                    (new Subscription { BlockCode = "government", CategoryCode = "resolutions", Name = "Постановления", LastRefreshDate = since }, new[] { stored }));
                var shell = (MainPage)phone.App.MainPage;
                ShellSection homeTab = await phone.Run(() => shell.CurrentItem.Items[0]);
                async Task<Subscription> Stored(string block) => (await new SubscriptionRepository().GetItemsAsync()).Single(s => s.BlockCode == block);
                // Polls for up to 20 seconds (200 × 100 ms) until government's refresh date moves,
                // which shows the start-up check has got past the failed federal subscription.
                for (int i = 0; i < 200 && (await Stored("government")).LastRefreshDate == since; i++)
                {
                    await Task.Delay(100);
                }
                HttpClient.DefaultProxy = online;
                Subscription failed = await Stored("federal_authorities");
                // The failed subscription keeps its old date and a zero count, and has no stored
                // documents.
                Assert.Equal((longAgo, 0), (failed.LastRefreshDate, failed.FreshDocumentsCount));
                Assert.Empty(await new SubscriptionDocumentsRepository().GetItemsAsync(failed.Id));

                // Advancing five minutes triggers the periodic check.
                await phone.AdvanceTime(TimeSpan.FromMinutes(5));
                // The badge sums government's new documents minus the one already stored, plus all
                // federal ones. For example, 5 government and 40 federal give "44".
                string expected = (government.Count - 1 + federal.Count).ToString();
                await phone.WaitUntil(() => Badge.GetText(homeTab) == expected, TimeSpan.FromSeconds(20));

                Subscription gov = await Stored("government");
                Subscription fed = await Stored("federal_authorities");
                // Since is five days back, so the new refresh date falls after yesterday's
                // midnight.
                Assert.True(gov.LastRefreshDate > since.AddDays(4));
                Assert.Equal(federal.Count, fed.FreshDocumentsCount);
                List<SubscriptionDocument> govDocs = await new SubscriptionDocumentsRepository().GetItemsAsync(gov.Id);
                // Government's stored numbers now equal every published one, including the one
                // stored before start.
                Assert.Equal(government.OrderBy(n => n), govDocs.Select(d => d.EoNumber).OrderBy(n => n));

                // The five-minute check runs again and stores nothing twice.
                await new SubscriptionDocumentsRepository().DeleteItemAsync(govDocs[0].Id);
                await phone.AdvanceTime(TimeSpan.FromMinutes(5));
                List<SubscriptionDocument> again = null;
                // Polls up to 100 times for the deleted row to come back.
                for (int i = 0; i < 100 && again?.Count != govDocs.Count; i++)
                {
                    await Task.Delay(100);
                    again = await new SubscriptionDocumentsRepository().GetItemsAsync(gov.Id);
                }
                // The deleted document is stored again and no other row is duplicated.
                Assert.Equal(govDocs.Select(d => d.EoNumber).OrderBy(n => n), again.Select(d => d.EoNumber).OrderBy(n => n));
                // With notifications off, no push topics are subscribed.
                Assert.Empty(phone.SubscribedTopics);
                Assert.Empty(phone.Crashes);
            }
            finally
            {
                // Restores the proxy even when an assertion fails mid-test.
                HttpClient.DefaultProxy = online;
            }
        }

        [Fact]
        public async Task WithNotificationsOnAPushAddsFreshDocumentsOnce()
        {
            using Phone phone = await StartWithAsync(true,
                (new Subscription { BlockCode = "government", CategoryCode = "resolutions", Name = "Постановления" }, new[] { "E1" }),
                (new Subscription { BlockCode = "president", CategoryCode = "decrees", Name = "Указы" }, new string[0]));
            var shell = (MainPage)phone.App.MainPage;
            ShellSection homeTab = await phone.Run(() => shell.CurrentItem.Items[0]);
            // With notifications on, start-up subscribes one block_category topic per
            // subscription.
            Assert.Equal(new[] { "government_resolutions", "president_decrees" }, phone.SubscribedTopics.OrderBy(t => t));

            // E1 is already stored; a push about an unknown section changes nothing.
            DateTime date = DateTime.Now;
            await phone.Push("government", "resolutions", date, new[] { "E1", "E2", "E3" });
            await phone.Push("nowhere", "none", date, new[] { "Z1" });
            // Of E1, E2 and E3 only two are new, so the badge reads "2"; the push for an unknown
            // section adds nothing.
            await phone.WaitUntil(() => Badge.GetText(homeTab) == "2");
            Subscription gov = (await new SubscriptionRepository().GetItemsAsync()).Single(s => s.BlockCode == "government");
            Assert.Equal(2, gov.FreshDocumentsCount);
            // The push date becomes the subscription's last refresh date.
            Assert.Equal(date, gov.LastRefreshDate);
            Assert.Equal(new[] { "E1", "E2", "E3" }, (await new SubscriptionDocumentsRepository().GetItemsAsync(gov.Id)).Select(d => d.EoNumber).OrderBy(n => n));
            // Three document rows in total, so Z1 was not stored under any subscription.
            Assert.Equal(3, (await new SubscriptionDocumentsRepository().GetItemsAsync()).Count);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task OpeningFromANotificationShowsTheSubscriptionsTab()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p => p.OpenFromNotification().Wait());
            var home = (HomePage)phone.Screen;
            RadTabView tabs = phone.Find<RadTabView>(home);
            // Opening from a notification selects the subscriptions tab and shows its content.
            await phone.WaitUntil(() => tabs.Items[3].IsSelected && tabs.Items[3].Content.IsVisible && !tabs.Items[0].IsSelected);
            Assert.True(((HomeViewModel)home.BindingContext).IsSubscriptionActive);
            // The flag is cleared once it has been used.
            Assert.False(App.OpenSubscriptionTab);
        }

        [Fact]
        public async Task APushChannelFailureShowsOneErrorDialogBeforeAndAfterTheMainPage()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p => p.FailPushChannel().Wait());
            await phone.WaitUntil(() => phone.Dialogs.Any());
            // Gives any duplicate dialog time to appear before checking there is exactly one.
            await Task.Delay(300);
            Dialog dialog = Assert.Single(phone.Dialogs);
            Assert.Equal("Ошибка", dialog.Title);
            // The error flag is cleared after its dialog is shown.
            Assert.False(App.NotificationChannelErrorOccurred);

            await phone.FailPushChannel();
            await phone.WaitUntil(() => phone.Dialogs.Count > 1);
            await Task.Delay(300);
            // A second failure after the main page is up shows one more dialog, for two in total.
            Assert.Equal(2, phone.Dialogs.Count);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SubscribingAndUnsubscribingOnABlockFollowsPushTopicsOnlyWhileNotificationsAreOn()
        {
            // The same flow runs with notifications on and off, each on a fresh app.
            foreach (bool notifications in new[] { true, false })
            {
                using Phone phone = await StartWithAsync(notifications);
                var home = (HomePage)phone.Screen;
                var vm = (HomeViewModel)home.BindingContext;
                RadTabView tabs = phone.Find<RadTabView>(home);
                View row = await phone.WaitFor(() => (View)phone.FindByText(tabs.Items[0].Content, "Президент"));
                await phone.Tap(row);
                BlockPage block = await phone.WaitForScreen<BlockPage>();
                var blockVm = (BlockViewModel)block.BindingContext;
                await phone.WaitUntil(() => blockVm.SubscriptionText == "Подписаться");
                // The bell is the block page's Image that has a gesture recognizer.
                Image bell = await phone.Run(() => phone.Find<Image>(block, image => image.GestureRecognizers.Any()));

                await phone.Tap(bell);
                await phone.WaitUntil(() => blockVm.SubscriptionText == "Отписаться");
                await phone.WaitUntil(() => vm.Subscriptions.Count == 1);
                await Task.Delay(200);
                // With no category the topic is the block code followed by an underscore, and it
                // is subscribed only when notifications are on.
                Assert.Equal(notifications ? new[] { "president_" } : new string[0], phone.SubscribedTopics);

                await phone.Tap(bell);
                await phone.WaitUntil(() => blockVm.SubscriptionText == "Подписаться" && vm.Subscriptions.Count == 0);
                await Task.Delay(200);
                Assert.Empty(phone.SubscribedTopics);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task StartDeletesOnlyViewedDocumentsOlderThanTheDayOfTheLastRefresh()
        {
            // Three days back, at 15:00.
            DateTime refresh = DateTime.Today.AddDays(-3).AddHours(15);
            var subscription = new Subscription { BlockCode = "president", CategoryCode = "decrees", Name = "Указы", LastRefreshDate = refresh };
            using Phone phone = await StartWithAsync(true, p => { }, (subscription, new string[0]));
            // Stored after the start; a second start cleans up.
            var repository = new SubscriptionDocumentsRepository();
            // Only OLD_VIEWED is both viewed and created before the day of the refresh.
            // SAME_DAY_VIEWED, at 01:00 that day, is earlier than 15:00 but survives because the
            // cutoff is the date. OLD_UNVIEWED survives because it is unviewed.
            foreach ((string number, bool viewed, DateTime created) in new[]
            {
                ("OLD_VIEWED", true, refresh.AddDays(-1)),
                ("OLD_UNVIEWED", false, refresh.AddDays(-1)),
                ("SAME_DAY_VIEWED", true, refresh.Date.AddHours(1)),
                ("NEW_VIEWED", true, refresh.AddDays(1))
            })
            {
                await repository.AddItemAsync(new SubscriptionDocument { SubscriptionId = subscription.Id, EoNumber = number, Viewed = viewed, CreationDate = created });
            }
            // The first phone is disposed before the second start.
            phone.Dispose();

            using Phone again = await _app.StartAppAsync(Environment.GetEnvironmentVariable("XDG_DATA_HOME"));
            // The second start is given the XDG_DATA_HOME value so it sees the rows written above.
            // After clean-up, three of the four rows remain, listed in name order.
            Assert.Equal(new[] { "NEW_VIEWED", "OLD_UNVIEWED", "SAME_DAY_VIEWED" },
                (await new SubscriptionDocumentsRepository().GetItemsAsync(subscription.Id)).Select(d => d.EoNumber).OrderBy(n => n));
        }

        private Task<Phone> StartWithAsync(bool notifications, params (Subscription, string[])[] subscriptions)
        {
            // Overload with no extra set-up.
            return StartWithAsync(notifications, p => { }, subscriptions);
        }

        /// <summary>
        /// Starts the app on a new data folder that already holds the subscriptions, each with
        /// its stored documents, and the notifications preference.
        /// </summary>
        private Task<Phone> StartWithAsync(bool notifications, Action<Phone> setUp, params (Subscription, string[])[] subscriptions)
        {
            // Everything inside runs before the app starts, so the app reads this data at
            // start-up.
            return _app.StartAppAsync(setUp: phone =>
            {
                // The caller's set-up, such as the platform or idiom, runs before the preference
                // and the data are written.
                setUp(phone);
                // This preference decides whether push topics are used or the timer fetches new
                // documents.
                Preferences.Set("IsNeedSubscriptionsNotification", notifications);
                // Blocks until every insert has finished, since setUp itself is synchronous.
                Task.Run(async () =>
                {
                    // Tables are created first because the data folder is new.
                    await new DataBaseService().CreateTables();
                    foreach ((Subscription subscription, string[] numbers) in subscriptions)
                    {
                        await new SubscriptionRepository().AddItemAsync(subscription);
                        foreach (string number in numbers)
                        {
                            // Each stored document's creation date is set to its subscription's
                            // last refresh date.
                            await new SubscriptionDocumentsRepository().AddItemAsync(new SubscriptionDocument { SubscriptionId = subscription.Id, EoNumber = number, CreationDate = subscription.LastRefreshDate });
                        }
                    }
                }).Wait();
            });
        }

        private static async Task<HashSet<string>> PublishedSinceAsync(string query, DateTime since)
        {
            // Reads only the first page of up to 100 items, with the date in dd.MM.yyyy form.
            JObject found = await AppFixture.AskPortalAsync<JObject>($"http://docs-test.example/api/documents/?{query}&PublishDateFrom={since:dd.MM.yyyy}&PageSize=100");
            // A set of EoNumbers, so duplicates collapse and order is lost.
            return found["Items"].Select(d => (string)d["EoNumber"]).ToHashSet();
        }
    }
}
