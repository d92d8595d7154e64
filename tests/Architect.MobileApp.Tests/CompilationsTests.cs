/*
 * Drives the app's compilations tab end to end on a simulated phone. Each test seeds data straight
 * into the repositories with the helpers at the bottom, shows the tab and then works its list,
 * toolbar, forms and prompts through the phone. It checks the results on screen and again in the
 * repositories. Rows reads each list row as its name followed by its favourites' count, so most
 * checks compare flat name/count arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using PhonePlatform;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The ПОДБОРКИ tab: compilations with their favourites' counts, a new compilation, deleting
    /// one, and a compilation's favourites on FavoritesPage.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class CompilationsTests
    {
        /// <summary>
        /// Name of the main compilation: it heads every row list here, and FavoritesPage shows it
        /// in upper case in its title.
        /// </summary>
        private const string Main = "Общее (все избранные документы)";
        /// <summary>
        /// Fixture shared by all tests in the collection; each test still starts its own phone from
        /// it.
        /// </summary>
        private readonly AppFixture _app;

        public CompilationsTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task TabShowsEachCompilationWithItsCountAndReloadsOnShowingAndPull()
        {
            using Phone phone = await _app.StartAppAsync();
            // Both favourites are linked to the main compilation and only the first also to
            // Кодексы, which gives the counts 2 and 1 below.
            Compilation codes = await AddCompilation("Кодексы");
            await AddFavorite("0001202612180001", "О мерах", codes);
            await AddFavorite("0001202612170002", "О награждении");

            CompilationsPage page = await ShowCompilations(phone);
            Assert.Equal(new[] { Main, "2", "Кодексы", "1" }, await Rows(phone, page));
            // Only the user's compilation has a delete icon.
            Assert.Equal(new[] { false, true }, await phone.Run(() => Compilations(page).Select(c => DeleteIcon(phone, page, c) != null).ToList()));

            // A favourite added while the tab is away shows on its next showing.
            await AddFavorite("0001202612180003", "О присвоении", codes);
            // Leaving for settings and coming back makes the tab show again, which is what reloads
            // it.
            await phone.GoTo("//settings");
            await phone.WaitForScreen<SettingsPage>();
            page = await ShowCompilations(phone);
            Assert.Equal(new[] { Main, "3", "Кодексы", "2" }, await Rows(phone, page));

            // And one added while it is shown, on pull-to-refresh.
            await AddFavorite("0001202612170004", "О Совете", codes);
            // SendRefreshing plays the pull gesture through the list's controller interface, run
            // through phone.Run like every view access here.
            await phone.Run(() => ((IListViewController)phone.FindByName<ListView>(page, "ItemsListView")).SendRefreshing());
            // Waits until loading is over and both compilations are back in the list before
            // reading rows.
            await phone.WaitUntil(() => !ViewModel(page).IsBusy && ViewModel(page).Compilations.Count == 2);
            Assert.Equal(new[] { Main, "4", "Кодексы", "3" }, await Rows(phone, page));
            // The refresh spinner has to be switched off again once the reload ends.
            Assert.False(await phone.Run(() => phone.FindByName<ListView>(page, "ItemsListView").IsRefreshing));
            // Crashes gathers exceptions raised in the app during the test; none may occur.
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task DesktopToolbarReloadsAndOpensTheNameForm()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p =>
            {
                // The setUp callback runs before the app starts, so the tab is built as a UWP
                // desktop page, the case in which it carries toolbar items.
                p.RuntimePlatform = Device.UWP;
                p.Idiom = TargetIdiom.Desktop;
            });
            CompilationsPage page = await ShowCompilations(phone);
            // The assertion fixes the items' order; ToolbarItems[0] and [1] below rely on it.
            Assert.Equal(new[] { "Добавить", "Обновить" }, page.ToolbarItems.Select(item => item.Text));

            // Added after the tab is shown, so only the Обновить item can bring it into the list.
            await AddFavorite("0001202612180001", "О мерах");
            await phone.Press(page.ToolbarItems[1]);
            await phone.WaitUntil(() => !ViewModel(page).IsBusy && ViewModel(page).Compilations.Count == 1);
            Assert.Equal(new[] { Main, "1" }, await Rows(phone, page));

            await phone.Press(page.ToolbarItems[0]);
            // Pressing Добавить only opens the name form; nothing is stored yet.
            Assert.True(ViewModel(page).IsShowNewCompilationControl);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task NewCompilationFormAddsANamedCompilationWithNoFavourites()
        {
            using Phone phone = await _app.StartAppAsync();
            CompilationsPage page = await ShowCompilations(phone);
            // Kept across the loop below: the same page and view model serve every round.
            var viewModel = ViewModel(page);

            // The title's folder icon opens the form; Добавить waits for a name; Отмена closes it.
            await phone.Tap(phone.FindByName<Image>(page, "AppendBtn"));
            Button add = await phone.Run(() => phone.Find<Button>(page, b => b.Text == "Добавить"));
            Assert.NotNull(add);
            // With no name typed, Добавить stays disabled.
            Assert.False(add.IsEnabled);
            await phone.Click(await phone.Run(() => phone.Find<Button>(page, b => b.Text == "Отмена")));
            Assert.False(viewModel.IsShowNewCompilationControl);
            // Find yields null once the form is closed.
            Assert.Null(await phone.Run(() => phone.Find<Button>(page, b => b.Text == "Добавить")));

            // The third name repeats the first, to check that duplicates are refused.
            foreach (string name in new[] { "Кодексы", "Налоги", "Кодексы" })
            {
                await phone.Tap(phone.FindByName<Image>(page, "AppendBtn"));
                await phone.Run(() => phone.Find<Entry>(page).Text = name);
                add = await phone.Run(() => phone.Find<Button>(page, b => b.Text == "Добавить"));
                // Typing a name is what enables the button.
                Assert.True(add.IsEnabled);
                await phone.Click(add);
                // The form closes after every Добавить, including for the duplicate.
                await phone.WaitUntil(() => !viewModel.IsShowNewCompilationControl);
            }

            // The second "Кодексы" (names are unique) is not added.
            Assert.Equal(new[] { Main, "0", "Кодексы", "0", "Налоги", "0" }, await Rows(phone, page));
            // Three stored compilations are the main one, Кодексы and Налоги, so the duplicate
            // never reached the repository.
            Assert.Equal(3, (await new CompilationRepository().GetItemsAsync()).Count);
        }

        /// <summary>
        /// One run per prompt button; answer is the exact text of the button to click.
        /// </summary>
        [Theory]
        [InlineData("Удалить подборку со всеми документами")]
        [InlineData("Удалить подборку, документы оставить в \"Общее\"")]
        [InlineData("Отмена")]
        public async Task DeletePromptRemovesTheCompilationAsAnswered(string answer)
        {
            using Phone phone = await _app.StartAppAsync();
            Compilation codes = await AddCompilation("Кодексы");
            Compilation taxes = await AddCompilation("Налоги");
            // Links made: both has main, Кодексы and Налоги (3), onlyCodes has main and Кодексы
            // (2), onlyTaxes has main and Налоги (2), 7 in all.
            Favorite both = await AddFavorite("0001202612180001", "О мерах", codes, taxes);
            Favorite onlyCodes = await AddFavorite("0001202612170002", "О награждении", codes);
            Favorite onlyTaxes = await AddFavorite("0001202612180003", "О присвоении", taxes);
            CompilationsPage page = await ShowCompilations(phone);

            // Index 1 is Кодексы, since the main compilation sits at index 0 and has no delete
            // icon.
            await phone.Tap(await phone.Run(() => DeleteIcon(phone, page, Compilations(page)[1])));
            Assert.True(ViewModel(page).IsShowRemoveCompilationControl);
            await phone.Click(await phone.Run(() => phone.Find<Button>(page, b => b.Text == answer)));
            // Waits until the prompt is gone, loading is over and the list is filled again.
            await phone.WaitUntil(() => !ViewModel(page).IsShowRemoveCompilationControl && !ViewModel(page).IsBusy && ViewModel(page).Compilations.Any());

            // Links and favourites are read straight from storage to check what the answer did
            // beyond the screen.
            IList<FavoriteCompilation> links = await new FavoriteCompilationRepository().GetItemsAsync();
            var favorites = (await new FavoriteRepository().GetItemsAsync()).Select(f => f.Id);
            var codesLinks = links.Where(l => l.CompilationId == codes.Id);
            var taxesLinks = links.Where(l => l.CompilationId == taxes.Id).Select(l => l.FavoriteId);
            if (answer == "Отмена")
            {
                Assert.Equal(new[] { Main, "3", "Кодексы", "2", "Налоги", "2" }, await Rows(phone, page));
                // Cancel keeps all 7 links traced above.
                Assert.Equal(7, links.Count);
            }
            else if (answer.Contains("оставить"))
            {
                // Only Кодексы goes; all three favourites stay in the main compilation and Налоги
                // keeps its 2.
                Assert.Equal(new[] { Main, "3", "Налоги", "2" }, await Rows(phone, page));
                Assert.Empty(codesLinks);
                // The remaining favourite ids, in the order they were added.
                Assert.Equal(new[] { both.Id, onlyCodes.Id, onlyTaxes.Id }, favorites);
            }
            else
            {
                // The codes' favourites go from every compilation and from the favourites.
                Assert.Equal(new[] { Main, "1", "Налоги", "1" }, await Rows(phone, page));
                // both and onlyCodes were in Кодексы, so only onlyTaxes is left, in the main
                // compilation and in Налоги, giving 1 and 1.
                Assert.Empty(codesLinks);
                Assert.Equal(new[] { onlyTaxes.Id }, taxesLinks);
                Assert.Equal(new[] { onlyTaxes.Id }, favorites);
            }
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task CompilationOpensItsFavouritesAndAFavouriteOpensItsDocument()
        {
            using Phone phone = await _app.StartAppAsync();
            Compilation codes = await AddCompilation("Кодексы");
            await AddFavorite("0001202612180001", "О мерах", codes);
            await AddFavorite("0001202612170002", "О награждении", codes);
            await AddFavorite("0001202612180003", "О присвоении");
            CompilationsPage page = await ShowCompilations(phone);

            // The count's red box opens the compilation as its name does.
            await phone.Tap(await phone.Run(() => phone.Find<Frame>(phone.FindByContext(page, Compilations(page)[1]))));
            // The Frame tapped above is the one inside the row bound to Кодексы.
            FavoritesPage favoritesPage = await phone.WaitForScreen<FavoritesPage>();
            var viewModel = (FavoritesViewModel)favoritesPage.BindingContext;
            // Only two favourites are in Кодексы; the third is linked to the main compilation
            // alone.
            await phone.WaitUntil(() => viewModel.Favorites.Count == 2);
            Assert.Equal("ПОДБОРКА КОДЕКСЫ", viewModel.Title);
            // Each favourite row reads name, date and number; the dates come from AddFavorite, so
            // ...0001 gives 01.03.2026 and ...0002 gives 02.03.2026.
            Assert.Equal(
                new[] { "О мерах", "01.03.2026", "0001202612180001", "О награждении", "02.03.2026", "0001202612170002" },
                await phone.Run(() => phone.Texts(phone.FindByName<ListView>(favoritesPage, "ItemsListView"))));

            // Pull-to-refresh shows a favourite added meanwhile.
            await AddFavorite("0001202612170004", "О Совете", codes);
            await phone.Run(() => ((IListViewController)phone.FindByName<ListView>(favoritesPage, "ItemsListView")).SendRefreshing());
            await phone.WaitUntil(() => viewModel.Favorites.Count == 3);
            Assert.False(await phone.Run(() => phone.FindByName<ListView>(favoritesPage, "ItemsListView").IsRefreshing));

            // Favorites[1] is О награждении, number 0001202612170002, the document awaited next.
            await phone.Select(phone.FindByName<ListView>(favoritesPage, "ItemsListView"), viewModel.Favorites[1]);
            DocumentPage document = await phone.WaitForScreen<DocumentPage>();
            // Document is null until the page has loaded it, hence the null-conditional access.
            await phone.WaitUntil(() => ((DocumentViewModel)document.BindingContext).Document?.EoNumber == "0001202612170002");

            // Back on the tab, the name opens the main compilation.
            await phone.GoTo("//compilations");
            page = await ShowCompilations(phone);
            // FindByText returns a plain object, so it is cast to View for Tap.
            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, Main)));
            favoritesPage = await phone.WaitForScreen<FavoritesPage>();
            viewModel = (FavoritesViewModel)favoritesPage.BindingContext;
            // All four favourites are in the main compilation.
            await phone.WaitUntil(() => viewModel.Favorites.Count == 4);
            Assert.Equal("ПОДБОРКА " + Main.ToUpperInvariant(), viewModel.Title);
            Assert.Empty(phone.Crashes);
        }

        private static CompilationsViewModel ViewModel(CompilationsPage page) => (CompilationsViewModel)page.BindingContext;

        private static List<Compilation> Compilations(CompilationsPage page) => ViewModel(page).Compilations.ToList();

        /// <summary>
        /// Takes the first Image inside the list cell bound to this compilation; for the main
        /// compilation there is none and Find gives null.
        /// </summary>
        private static Image DeleteIcon(Phone phone, CompilationsPage page, Compilation compilation) =>
            phone.Find<Image>(phone.FindByContext(phone.FindByName<ListView>(page, "ItemsListView"), compilation));

        /// <summary>
        /// Runs on the phone's side, like every other view access in these tests.
        /// </summary>
        private static Task<IReadOnlyList<string>> Rows(Phone phone, CompilationsPage page) =>
            phone.Run(() => phone.Texts(phone.FindByName<ListView>(page, "ItemsListView")));

        /// <summary>
        /// Switches to the ПОДБОРКИ tab and waits for its list.
        /// </summary>
        private static async Task<CompilationsPage> ShowCompilations(Phone phone)
        {
            // Returns once the tab's page exists, loading is over and the list holds at least one
            // compilation, so rows can be read right away.
            await phone.GoTo("//compilations");
            CompilationsPage page = await phone.WaitForScreen<CompilationsPage>();
            await phone.WaitUntil(() => !ViewModel(page).IsBusy && ViewModel(page).Compilations.Any());
            return page;
        }

        private static async Task<Compilation> AddCompilation(string name)
        {
            // Stored through the repository, not through the screen; callers use the returned
            // object's Id for links and checks.
            var compilation = new Compilation { Name = name };
            await new CompilationRepository().AddItemAsync(compilation);
            return compilation;
        }

        /// <summary>
        /// A favourite as DocumentPage's star stores it: in "Общее" and in the given compilations.
        /// Its date is the day of March 2026 that ends its number.
        /// </summary>
        private static async Task<Favorite> AddFavorite(string number, string name, params Compilation[] compilations)
        {
            // The last digit of the number is the day in March 2026: "0001202612170002" gives 2
            // March 2026; a final digit of 0 would throw.
            var favorite = new Favorite { DocumentNumber = number, DocumentName = name, DocumentDate = new DateTime(2026, 3, int.Parse(number.Substring(number.Length - 1))) };
            await new FavoriteRepository().AddItemAsync(favorite);
            // The main compilation is looked up on each call, so each favourite gets its link to
            // it.
            Compilation main = await new CompilationRepository().GetMainItemAsync();
            // Prepend puts the main compilation first; with no compilations given, the favourite
            // is linked to the main one only.
            foreach (Compilation compilation in compilations.Prepend(main))
            {
                await new FavoriteCompilationRepository().AddItemAsync(new FavoriteCompilation { FavoriteId = favorite.Id, CompilationId = compilation.Id });
            }
            return favorite;
        }
    }
}
