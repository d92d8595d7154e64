/*
 * Tests the settings switch for new-document notifications by driving the app on a simulated Phone
 * from AppFixture. Each test starts the app in a fresh data folder, opens the settings tab, flips
 * the switch and checks the stored IsNeedSubscriptionsNotification preference and the phone's
 * subscribed push topics. Restarting on the same data folder keeps preferences and subscriptions,
 * so restarts test both persistence and subscribing at start. UI work goes through phone.Run, and
 * effects that finish later are awaited with WaitUntil.
 */
using System.Linq;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.Views;
using PhonePlatform;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The НАСТРОЙКИ tab's switch for new-document notifications: the stored preference and the
    /// push topics of the stored subscriptions.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SettingsTests
    {
        /// <summary>
        /// Expected topics for the two subscriptions from StartWithSubscriptions: block code,
        /// underscore, then category code, which is empty for a whole block. They are listed in
        /// descending order so they can be compared with the phone's topics sorted by
        /// OrderByDescending.
        /// </summary>
        private static readonly string[] Topics = { "president_decrees", "government_" };
        private readonly AppFixture _app;

        public SettingsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task SwitchShowsTheStoredChoiceAcrossRestarts()
        {
            string dataFolder = _app.NewDataFolder();
            using (Phone phone = await _app.StartAppAsync(dataFolder))
            {
                Switch toggle = await ShowSettings(phone);
                Assert.True(toggle.IsToggled);
                await Toggle(phone, toggle, false);
                // The default is true, so this passes only if turning the switch off actually
                // wrote false.
                Assert.False(Preferences.Get("IsNeedSubscriptionsNotification", true));
            }
            using (Phone phone = await _app.StartAppAsync(dataFolder))
            {
                Switch toggle = await ShowSettings(phone);
                Assert.False(toggle.IsToggled);
                await Toggle(phone, toggle, true);
                // The default is now false, so only a written true passes.
                Assert.True(Preferences.Get("IsNeedSubscriptionsNotification", false));
            }
            using (Phone phone = await _app.StartAppAsync(dataFolder))
            {
                // A third start checks that the stored true survives a restart, and that nothing
                // in this run showed a dialog or crashed.
                Assert.True((await ShowSettings(phone)).IsToggled);
                Assert.Empty(phone.Dialogs);
                Assert.Empty(phone.Crashes);
            }
        }

        [Fact]
        public async Task TurningOffUnsubscribesAndTurningOnSubscribesEveryTopic()
        {
            using Phone phone = await StartWithSubscriptions();
            // Both topics are already subscribed at start, before the settings tab is opened.
            Assert.Equal(Topics, phone.SubscribedTopics.OrderByDescending(t => t));
            Switch toggle = await ShowSettings(phone);

            await Toggle(phone, toggle, false);
            // Unsubscribing finishes after the toggle returns, so the test waits for the topic set
            // to empty.
            await phone.WaitUntil(() => phone.SubscribedTopics.Count == 0);
            Assert.False(Preferences.Get("IsNeedSubscriptionsNotification", true));

            await Toggle(phone, toggle, true);
            await phone.WaitUntil(() => phone.SubscribedTopics.Count == 2);
            Assert.Equal(Topics, phone.SubscribedTopics.OrderByDescending(t => t));
            Assert.Empty(phone.Dialogs);
            // Notifications are allowed here, so turning the switch on never sends the user to the
            // system settings.
            Assert.Equal(0, phone.SettingsOpenedCount);
        }

        [Theory]
        [InlineData("OK")]
        [InlineData("Не сейчас")]
        public async Task TurningOnWithNotificationsNotAllowedAsksFirst(string answer)
        {
            using Phone phone = await StartWithSubscriptions();
            // Set before the switch is used, so turning it on meets the not-allowed case.
            phone.NotificationsAllowed = false;
            // Showing the stored choice asks nothing; turning off asks nothing.
            Switch toggle = await ShowSettings(phone);
            await Toggle(phone, toggle, false);
            await phone.WaitUntil(() => phone.SubscribedTopics.Count == 0);
            Assert.Empty(phone.Dialogs);

            // The answer is queued before toggling so the dialog that follows can take it.
            phone.Answers.Enqueue(answer);
            await Toggle(phone, toggle, true);
            await phone.WaitUntil(() => phone.Dialogs.Any());
            Dialog dialog = Assert.Single(phone.Dialogs);
            Assert.Equal("Включите уведомления", dialog.Title);
            Assert.Equal(new[] { "OK", "Не сейчас" }, dialog.Buttons);

            // OK opens the system settings once, and the switch stays on with both topics
            // subscribed. The other answer turns the switch back off and stores false, with no
            // topics and no settings opened.
            if (answer == "OK")
            {
                await phone.WaitUntil(() => phone.SubscribedTopics.Count == 2);
                Assert.Equal(1, phone.SettingsOpenedCount);
                Assert.True(toggle.IsToggled);
                Assert.True(Preferences.Get("IsNeedSubscriptionsNotification", false));
            }
            else
            {
                await phone.WaitUntil(() => !toggle.IsToggled);
                Assert.False(Preferences.Get("IsNeedSubscriptionsNotification", true));
                Assert.Empty(phone.SubscribedTopics);
                Assert.Equal(0, phone.SettingsOpenedCount);
                // Switching back off asks nothing more.
                Assert.Single(phone.Dialogs);
            }
            Assert.Empty(phone.Crashes);
        }

        /// <summary>
        /// Starts the app with two stored subscriptions, a block's category and a whole block
        /// (stored as a setup step, then a restart, so the start subscribes their topics).
        /// </summary>
        private async Task<Phone> StartWithSubscriptions()
        {
            string dataFolder = _app.NewDataFolder();
            // This first start exists only to create storage for the repository and is disposed
            // before the restart.
            using (await _app.StartAppAsync(dataFolder))
            {
                await new SubscriptionRepository().AddItemAsync(new Subscription { BlockCode = "president", CategoryCode = "decrees", Name = "Указы" });
                await new SubscriptionRepository().AddItemAsync(new Subscription { BlockCode = "government", Name = "Правительство" });
            }
            // The second start subscribes the stored topics. The caller owns and disposes this
            // phone.
            return await _app.StartAppAsync(dataFolder);
        }

        /// <summary>
        /// Switches to the НАСТРОЙКИ tab and gives its switch.
        /// </summary>
        private static async Task<Switch> ShowSettings(Phone phone)
        {
            await phone.GoTo("//settings");
            // The switch is looked for only once the settings page is on screen.
            SettingsPage page = await phone.WaitForScreen<SettingsPage>();
            return await phone.Run(() => phone.Find<Switch>(page));
        }

        /// <summary>
        /// The user flips the switch, as its renderer reports it.
        /// </summary>
        private static Task Toggle(Phone phone, Switch toggle, bool on)
        {
            // Sets the value as coming from the native control, the way a real flip by the user
            // would reach the page.
            return phone.Run(() => ((IElementController)toggle).SetValueFromRenderer(Switch.IsToggledProperty, on));
        }
    }
}
