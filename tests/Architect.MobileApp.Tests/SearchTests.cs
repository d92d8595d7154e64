/*
 * Drives the app's ПОИСК tab end to end on a simulated Phone, with each test starting its own app
 * through the shared AppFixture and disposing it afterwards. OpenSearch waits for the authority
 * and document-type lists before anything is asserted. Actions go through phone.Tap, phone.Run and
 * view-model commands, and results are read from view models, rendered texts and the repositories
 * DependencyService resolves. HttpClient.DefaultProxy is process-wide state: Offline swaps it so
 * requests fail, and each caller restores it in a finally block so later requests and tests reach
 * the portal again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Architect.MobileApp.Controls;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views;
using Architect.MobileApp.Views.Shared;
using Newtonsoft.Json.Linq;
using PhonePlatform;
using Xamarin.Forms;
using Xunit;

namespace Architect.MobileApp.Tests
{
    /// <summary>
    /// The ПОИСК tab: the filter form, saved searches and the search results, from the app's start
    /// against the portal API stand-in.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class SearchTests
    {
        /// <summary>
        /// Shared by every test in AppCollection; each test still gets a fresh Phone from
        /// StartAppAsync.
        /// </summary>
        private readonly AppFixture _app;

        /// <summary>
        /// xUnit injects the collection fixture here.
        /// </summary>
        public SearchTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task SearchTabShowsTheStandInsListsAndClearsDatesOnItsFirstShowingOnly()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);

            // The lists are read straight from the portal, so the test checks the app shows the
            // server's names in the server's order.
            JArray authorities = await Get("api/signatoryauthorities/");
            JArray types = await Get("api/documenttypes/");
            Assert.Equal(authorities.Select(a => (string)a["Name"]), viewModel.Authorities.Select(a => a.Name));
            Assert.Equal(types.Select(t => (string)t["Name"]), viewModel.DocumentTypes.Select(t => t.Name));
            // Three date periods with two ends each, so six empty-date placeholders on a first
            // showing.
            Assert.Equal(6, (await phone.Run(() => phone.Texts(page))).Count(text => text == "дд.мм.гггг"));

            // A date chosen, another tab and back: the date stays.
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(Periods(phone, page)[0], "дд.мм.гггг")));
            // Leaving the tab and coming back must not clear the chosen date; only the first
            // showing clears them.
            await phone.GoTo("//home");
            await phone.WaitForScreen<HomePage>();
            await phone.GoTo("//search");
            await phone.WaitForScreen<SearchPage>();
            // Appearing work runs asynchronously, so the test waits for IsBusy to drop before
            // reading the date.
            await phone.WaitUntil(() => !viewModel.IsBusy);
            Assert.True(viewModel.DocumentSignDate.IsFromDateSelected);
            // Tapping an empty from-date fills it with today, as the date-range test also checks.
            Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), viewModel.DocumentSignDate.DateFromText);
            // Crashes collects the app's unhandled failures; any entry fails the test.
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task SearchTabFetchesTheListsWhenTheStartCouldNotCacheThem()
        {
            // Requests fail during start-up, so the app cannot cache the lists and the search tab
            // has to fetch them itself.
            IWebProxy proxy = Offline();
            Phone phone;
            try
            {
                phone = await _app.StartAppAsync();
            }
            finally
            {
                // The proxy is restored right after start-up, and even if start-up throws, so the
                // tab's own fetch can succeed.
                HttpClient.DefaultProxy = proxy;
            }
            // phone is assigned inside try, so it is disposed in a separate using block.
            using (phone)
            {
                (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);

                // Six of each is what the portal returns once requests work again.
                Assert.Equal(6, viewModel.Authorities.Count);
                Assert.Equal(6, viewModel.DocumentTypes.Count);
            }
        }

        [Fact]
        public async Task ChoosingAnAuthorityFiltersItsListShowsItsNameAndReloadsItsDocumentTypes()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            // With no authority chosen the label shows its placeholder in gray.
            var authorityLabel = (Label)await phone.Run(() => phone.FindByText(page, "Принявший орган"));
            Assert.Equal(Color.Gray, authorityLabel.TextColor);

            // Tapping the label opens the authority list with its name filter.
            await phone.Tap(authorityLabel);
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page, l => l.ItemsSource == viewModel.Authorities));
            Entry filter = await phone.Run(() => phone.Find<Entry>(page, e => e.Placeholder == "Поиск по названию"));
            // "м" appears in every authority name, so all six rows stay.
            await phone.Run(() => filter.Text = "м");
            Assert.Equal(6, (await phone.Run(() => phone.Texts(list))).Count);
            // The lowercase filter still matches names that start with "Министерство", so matching
            // ignores case; two of the six match.
            await phone.Run(() => filter.Text = "министерство");
            Assert.Equal(
                new[] { "Министерство финансов Российской Федерации", "Министерство здравоохранения Российской Федерации" },
                await phone.Run(() => phone.Texts(list)));

            // Choosing a row puts its name on the label and turns the label black.
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(list, "Министерство финансов Российской Федерации")));
            Assert.Equal("Министерство финансов Российской Федерации", authorityLabel.Text);
            Assert.Equal(Color.Black, authorityLabel.TextColor);
            // Closing the list reloads the document types for the chosen authority, which yields
            // just "Приказ" here; the reload is asynchronous, hence the wait.
            await phone.Tap(await phone.Run(() => phone.Find<Button>(page, b => b.Text == "Закрыть")));
            await phone.WaitUntil(() => viewModel.DocumentTypes.Count == 1);
            Assert.Equal("Приказ", viewModel.DocumentTypes[0].Name);
            Assert.False(viewModel.IsShowAuthoritiesControl);
        }

        [Fact]
        public async Task ChoosingDocumentTypesFiltersTheListAndShowsTheChosenNames()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            // The document-type picker is multi-select, unlike the authority picker.
            var typesLabel = (Label)await phone.Run(() => phone.FindByText(page, "Вид документа"));

            await phone.Tap(typesLabel);
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(page, l => l.ItemsSource == viewModel.DocumentTypes));
            Entry filter = await phone.Run(() => phone.Find<Entry>(page, e => e.Placeholder == "Поиск по названию"));
            await phone.Run(() => filter.Text = "закон");
            // "закон" matches inside "Федеральный закон" and at the start of "Закон", so the
            // filter looks for a substring regardless of case.
            Assert.Equal(new[] { "Федеральный закон", "Закон" }, await phone.Run(() => phone.Texts(list)));

            // The label joins the selected names with ", " in the order they were chosen.
            await phone.Select(list, viewModel.DocumentTypes[0]);
            await phone.Select(list, viewModel.DocumentTypes[1]);
            Assert.Equal("Федеральный закон, Закон", typesLabel.Text);
            Assert.Equal(Color.Black, typesLabel.TextColor);

            // Clearing the selection brings back the gray placeholder.
            await phone.Run(() => list.SelectedItems.Clear());
            Assert.Equal("Вид документа", typesLabel.Text);
            Assert.Equal(Color.Gray, typesLabel.TextColor);
        }

        [Fact]
        public async Task EachDateRangeSetsTodayOnATapOpensItsPickerAndBoundsTheOtherEnd()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            // The period controls come back in page order, bound to the sign, publication and
            // registration dates.
            List<DatePeriodElement> periods = await phone.Run(() => Periods(phone, page));
            Assert.Equal(
                new[] { viewModel.DocumentSignDate, viewModel.DocumentPublicationDate, viewModel.DocumentRegDate },
                periods.Select(period => period.BindingContext));

            foreach (DatePeriodElement period in periods)
            {
                var model = (DatePeriodModel)period.BindingContext;
                // DateFrom and DateTo are the picker names inside each period's template.
                var from = period.FindByName<DatePicker>("DateFrom");
                var to = period.FindByName<DatePicker>("DateTo");
                // Only the two date labels carry tap gestures; the first is the from end and the
                // second the to end.
                List<Label> texts = await phone.Run(() => phone.Descendants(period).OfType<Label>().Where(l => l.GestureRecognizers.Any()).ToList());
                Assert.Equal(new[] { "дд.мм.гггг", "дд.мм.гггг" }, texts.Select(l => l.Text));
                var opened = new List<DatePicker>();
                // Focus requests show which picker a tap opened; the list should end up as from,
                // then to.
                from.FocusChangeRequested += (sender, e) => opened.Add(from);
                to.FocusChangeRequested += (sender, e) => opened.Add(to);

                // The first tap fills the from end with today before any picker value is set.
                await phone.Tap(texts[0]);
                Assert.Equal(DateTime.Today.ToString("dd.MM.yyyy"), texts[0].Text);
                // A from date 20 days back becomes the to picker's minimum, and a to date 5 days
                // back becomes the from picker's maximum, so the range cannot be inverted.
                await phone.Run(() => from.Date = DateTime.Today.AddDays(-20));
                Assert.Equal(DateTime.Today.AddDays(-20), to.MinimumDate);
                await phone.Tap(texts[1]);
                await phone.Run(() => to.Date = DateTime.Today.AddDays(-5));
                Assert.Equal(DateTime.Today.AddDays(-5), from.MaximumDate);
                Assert.Equal(new[] { from, to }, opened);
                Assert.Equal(
                    new[] { DateTime.Today.AddDays(-20).ToString("dd.MM.yyyy"), DateTime.Today.AddDays(-5).ToString("dd.MM.yyyy") },
                    texts.Select(l => l.Text));
                // Both ends count as selected once each has been set.
                Assert.True(model.IsFromDateSelected && model.IsToDateSelected);
            }
        }

        [Fact]
        public async Task FindSendsTheFilterToTheResultsAndResetClearsTheForm()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            // The authority is set on the model directly; hiding the control triggers the
            // document-type reload, which gives three types for the President.
            await phone.Run(() =>
            {
                viewModel.SelectedAuthority = viewModel.Authorities.First(a => a.Name.StartsWith("Президент"));
                viewModel.HideAuthoritiesControlCommand.Execute(null);
            });
            await phone.WaitUntil(() => viewModel.DocumentTypes.Count == 3);
            await phone.Run(() =>
            {
                // The first two of the three types are chosen, along with a publication start 400
                // days back and two typed entries.
                viewModel.SelectedDocumentTypes.AddRange(viewModel.DocumentTypes.Take(2));
                viewModel.DocumentPublicationDate.SetFromDate(DateTime.Today.AddDays(-400));
                SetEntry(phone, page, "Номер документа", "1");
                SetEntry(phone, page, "Название документа", "о");
            });

            // Найти opens a results page whose model carries the SearchObject built from the form.
            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Найти")));
            SearchResultPage results = await phone.WaitForScreen<SearchResultPage>();
            SearchObject filter = ((SearchResultViewModel)results.BindingContext).SearchObject;
            Assert.Equal(viewModel.Authorities.First(a => a.Name.StartsWith("Президент")).Id, filter.SignatoryAuthorityId);
            // The chosen types travel as their Id strings, upper-cased and comma-joined, the same
            // format that SearchObjectTests splits into repeated keys.
            Assert.Equal(string.Join(",", viewModel.DocumentTypes.Take(2).Select(t => t.Id.ToString().ToUpperInvariant())), filter.DocumentTypes);
            // NumberSearchType is 3 although the test never sets it, so the form sends 3 by
            // default; it pairs with the typed number "1", name "о" and the publication date.
            Assert.Equal((3, "1", "о", DateTime.Today.AddDays(-400)), (filter.NumberSearchType, filter.Number, filter.DocumentName, filter.PublishDateFrom));

            await phone.Back();
            await phone.WaitForScreen<SearchPage>();
            // Сбросить clears the authority, so the document types reload back to all six.
            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Сбросить")));
            await phone.WaitUntil(() => viewModel.DocumentTypes.Count == 6);
            Assert.Empty(viewModel.SelectedDocumentTypes);
            Assert.Null(viewModel.SelectedAuthority);
            // The first page text is skipped; the next two must be the gray placeholders again.
            Assert.Equal(new[] { "Принявший орган", "Вид документа" }, (await phone.Run(() => phone.Texts(page))).Skip(1).Take(2));
            Assert.False(viewModel.DocumentPublicationDate.IsFromDateSelected);
            // Reset empties the text entries to "" rather than null.
            Assert.Equal(new[] { "", "" }, new[] { viewModel.Number, viewModel.Name });
        }

        [Fact]
        public async Task SavingTheFilterWantsANameOnTheSearchPageAndOnTheResultsPage()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            await phone.Run(() => SetEntry(phone, page, "Номер документа", "12"));

            // The save icon opens the name form, and saving with no name keeps the form open and
            // stores nothing.
            await phone.Tap(page.FindByName<Image>("SaveSearchBtn"));
            await phone.Tap(await phone.Run(() => phone.Find<ExtendedButton>(page, b => b.Text == "Сохранить")));
            Assert.True(viewModel.IsShowAddSearchObjectControl);
            Assert.Empty(await Repository<SearchObjectRepository>().GetItemsAsync());
            await phone.Run(() => SetEntry(phone, page, "Название", "Номер 12"));
            await phone.Tap(await phone.Run(() => phone.Find<ExtendedButton>(page, b => b.Text == "Сохранить")));
            // A named save closes the form.
            await phone.WaitUntil(() => !viewModel.IsShowAddSearchObjectControl);

            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Найти")));
            SearchResultPage results = await phone.WaitForScreen<SearchResultPage>();
            var resultsModel = (SearchResultViewModel)results.BindingContext;
            // On the results page the save form is opened by the title icon bound to
            // ShowAddSearchObjectControlCommand.
            await phone.Tap(await phone.Run(() => TitleIcon(phone, results, resultsModel.ShowAddSearchObjectControlCommand)));
            await phone.Run(() => SetEntry(phone, results, "Название", "Из результатов"));
            await phone.Tap(await phone.Run(() => phone.Find<ExtendedButton>(results, b => b.Text == "Сохранить")));
            await phone.WaitUntil(() => !resultsModel.IsShowAddSearchObjectControl);

            IList<SearchObject> saved = await Repository<SearchObjectRepository>().GetItemsAsync();
            // Both saved searches keep the typed number 12 and the default NumberSearchType 3, in
            // the order they were saved.
            Assert.Equal(new[] { ("Номер 12", "12", 3), ("Из результатов", "12", 3) }, saved.Select(s => (s.Name, s.Number, s.NumberSearchType)));
        }

        [Fact]
        public async Task SavedSearchesOpenTheFormFilledAndAreDeletedOnYesOnly()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            Authority president = viewModel.Authorities.First(a => a.Name.StartsWith("Президент"));
            DocumentType[] types = viewModel.DocumentTypes.Where(t => t.Name == "Указ" || t.Name == "Распоряжение").ToArray();
            // The saved searches are seeded on the main thread: one with little filled in and one
            // with every field kind.
            await phone.Run(async () =>
            {
                var repository = Repository<SearchObjectRepository>();
                await repository.AddItemAsync(new SearchObject { Name = "Первый", Number = "5" });
                await repository.AddItemAsync(new SearchObject
                {
                    Name = "Указы",
                    SignatoryAuthorityId = president.Id,
                    DocumentTypes = string.Join(",", types.Select(t => t.Id.ToString().ToUpperInvariant())),
                    Number = "7",
                    DocumentName = "указ",
                    EoNumber = "0001",
                    RegNumber = "R-1",
                    DocumentDateFrom = DateTime.Today.AddDays(-30),
                    PublishDateTo = DateTime.Today.AddDays(-2),
                    RegDateFrom = DateTime.Today.AddDays(-9)
                });
            });

            // SearchObjectsListBtn opens the saved-searches list, which loads asynchronously.
            await phone.Tap(page.FindByName<Image>("SearchObjectsListBtn"));
            SearchObjectsPage list = await phone.WaitForScreen<SearchObjectsPage>();
            var listModel = (SearchObjectsViewModel)list.BindingContext;
            await phone.WaitUntil(() => listModel.SearchObjects.Count == 2);
            // The first text on the list page is not a saved name, so it is skipped.
            Assert.Equal(new[] { "Первый", "Указы" }, await phone.Run(() => phone.Texts(list).Skip(1).ToList()));

            // Tapping a saved search opens a SearchPage with its own model, filled from that
            // search.
            await phone.Tap((View)await phone.Run(() => phone.FindByText(list, "Указы")));
            var filled = await phone.WaitFor(() => phone.Screen as SearchPage);
            var filledModel = (SearchViewModel)filled.BindingContext;
            // The authority is filled after the lists load, so the test waits for it before
            // reading the other fields.
            await phone.WaitUntil(() => filledModel.SelectedAuthority != null);
            Assert.Equal(president.Id, filledModel.SelectedAuthority.Id);
            Assert.Equal(types.Select(t => t.Id), filledModel.SelectedDocumentTypes.Cast<DocumentType>().Select(t => t.Id));
            Assert.Equal(("7", "указ", "0001", "R-1"), (filledModel.Number, filledModel.Name, filledModel.EoNumber, filledModel.RegNumber));
            // Each saved date lands on its own period end: DocumentDateFrom on the sign date's
            // from, PublishDateTo on the publication date's to, RegDateFrom on the registration
            // date's from.
            Assert.Equal(
                new[] { DateTime.Today.AddDays(-30), DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-9) },
                new[] { filledModel.DocumentSignDate.DateFrom, filledModel.DocumentPublicationDate.DateTo, filledModel.DocumentRegDate.DateFrom });
            IReadOnlyList<string> texts = await phone.Run(() => phone.Texts(filled));
            // The labels show the restored authority name and the joined type names, not their
            // placeholders.
            Assert.Contains("Президент Российской Федерации", texts);
            Assert.Contains("Указ, Распоряжение", texts);

            await phone.Back();
            await phone.WaitForScreen<SearchObjectsPage>();
            // A row's delete icon is the Image sharing a parent with that row's name label.
            View deleteIcon(string name) => phone.Find<Image>(phone.FindByText(list, name).Parent);
            // Answers feeds the confirmation dialog; "Нет" keeps the item, and the wait only
            // confirms the dialog appeared.
            phone.Answers.Enqueue("Нет");
            await phone.Tap(await phone.Run(() => deleteIcon("Первый")));
            await phone.WaitUntil(() => phone.Dialogs.Count == 1);
            // "Да" on the second row deletes it, leaving one saved search in both the list and the
            // repository.
            phone.Answers.Enqueue("Да");
            await phone.Tap(await phone.Run(() => deleteIcon("Указы")));
            await phone.WaitUntil(() => listModel.SearchObjects.Count == 1);
            Assert.Equal("Удаление поиска", phone.Dialogs[1].Title);
            Assert.Equal("Первый", Assert.Single(await Repository<SearchObjectRepository>().GetItemsAsync()).Name);
        }

        [Fact]
        public async Task ResultsShowTheCountLoadThirtyAtATimeStarFavouritesAndOpenADocument()
        {
            using Phone phone = await _app.StartAppAsync();
            // The portal is asked for up to 100 documents directly, to learn the total and the
            // order the results should show.
            JObject all = JObject.Parse(await new HttpClient().GetStringAsync("http://docs-test.example/api/documents/?PageSize=100"));
            // The second document is made a favourite before the search runs, so its mark has to
            // come from storage.
            string favourite = (string)all["Items"][1]["EoNumber"];
            await phone.Run(() => Repository<FavoriteRepository>().AddItemAsync(new Favorite { DocumentNumber = favourite, DocumentName = "x", DocumentDate = DateTime.Today }));
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);

            (SearchResultPage results, SearchResultViewModel resultsModel) = await RunSearch(phone, page);
            int total = (int)all["ItemsTotalCount"];
            Assert.Contains($"Найдено документов: {total}", await phone.Run(() => phone.Texts(results)));
            CollectionView list = await phone.Run(() => phone.Find<CollectionView>(results, l => l.ItemsSource == resultsModel.Documents));
            // Raising the remaining-items threshold stands for scrolling near the end and appends
            // the next page of 30; IsAppend turns false when the append is done.
            await phone.Run(() => list.SendRemainingItemsThresholdReached());
            await phone.WaitUntil(() => resultsModel.Documents.Count == 60 && !resultsModel.IsAppend);
            await phone.Run(() => list.SendRemainingItemsThresholdReached());
            // The second append reaches the total, so with pages of 30 the third page is the last
            // one.
            await phone.WaitUntil(() => resultsModel.Documents.Count == total && !resultsModel.IsAppend);
            Assert.Equal(all["Items"].Take(total).Select(d => (string)d["EoNumber"]), resultsModel.Documents.Select(d => d.EoNumber));
            Assert.Equal(new[] { favourite }, resultsModel.Documents.Where(d => d.IsFavorite).Select(d => d.EoNumber));
            // Exactly one image in the list is bound to a Document, matching the single favourite.
            Assert.Equal(1, await phone.Run(() => phone.Descendants(list).OfType<Image>().Count(i => i.BindingContext is Document)));

            // Tapping the third result opens DocumentPage, whose document loads asynchronously.
            await phone.Tap(await phone.Run(() => phone.FindByContext(list, resultsModel.Documents[2])));
            DocumentPage document = await phone.WaitForScreen<DocumentPage>();
            Assert.Equal(resultsModel.Documents[2].EoNumber, await phone.WaitFor(() => ((DocumentViewModel)document.BindingContext).Document?.EoNumber));
        }

        [Fact]
        public async Task ResultsSayWhenNothingMatchesAndWhenTheRequestFails()
        {
            using Phone phone = await _app.StartAppAsync();
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            // A number that matches nothing gives an empty result list with the "not found" text.
            await phone.Run(() => SetEntry(phone, page, "Номер документа", "нет-такого"));
            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Найти")));
            SearchResultPage results = await phone.WaitForScreen<SearchResultPage>();
            await phone.WaitUntil(() => EmptyText(results) == "Документы не найдены");
            Assert.Empty(((SearchResultViewModel)results.BindingContext).Documents);

            await phone.Back();
            await phone.WaitForScreen<SearchPage>();
            // With requests failing, a second Найти opens a new results page that must show the
            // connection error instead.
            IWebProxy proxy = Offline();
            try
            {
                await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Найти")));
                // The earlier results page is excluded so the test waits for the new one.
                SearchResultPage failed = await phone.WaitFor(() => phone.Screen is SearchResultPage shown && shown != results ? shown : null);
                // The failing request gets a longer wait than the default.
                await phone.WaitUntil(() => EmptyText(failed) == "Ошибка подключения", TimeSpan.FromSeconds(20));
            }
            finally
            {
                // Restored even if the wait fails, so later tests reach the portal.
                HttpClient.DefaultProxy = proxy;
            }
        }

        [Fact]
        public async Task MarkingTheResultsStoresFavouritesInTheMainAndTheChosenCompilations()
        {
            using Phone phone = await _app.StartAppAsync();
            await phone.Run(async () =>
            {
                // Two personal compilations exist before marking; the main "Общее" compilation is
                // fetched separately below.
                await Repository<CompilationRepository>().AddItemAsync(new Compilation { Name = "Работа" });
                await Repository<CompilationRepository>().AddItemAsync(new Compilation { Name = "Дом" });
            });
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            (SearchResultPage results, SearchResultViewModel resultsModel) = await RunSearch(phone, page);
            // The first result is already a favourite, in storage and on its model, before the 30
            // loaded results are marked.
            Document already = resultsModel.Documents[0];
            await phone.Run(() => Repository<FavoriteRepository>().AddItemAsync(new Favorite { DocumentNumber = already.EoNumber, DocumentName = "x", DocumentDate = DateTime.Today }));
            await phone.Run(() => already.IsFavorite = true);

            await phone.Tap(await phone.Run(() => TitleIcon(phone, results, resultsModel.MarkFavoriteCommand)));
            await phone.WaitUntil(() => resultsModel.IsShowCompilationsControl);
            // The message counts the loaded documents against the total found.
            Assert.Contains("Документы 30/75 добавлены в подборку \"Общее\". Добавить документы так же в одну из персональных подборок?", await phone.Run(() => phone.Texts(results)));
            // 30 favourites in all: the existing one plus 29 new ones, so the already-favourite
            // document is not stored twice.
            Assert.Equal(30, (await Repository<FavoriteRepository>().GetItemsAsync()).Count);
            Compilation main = await Repository<CompilationRepository>().GetMainItemAsync();
            // Only the 29 newly stored favourites are linked to the main compilation.
            Assert.Equal(29, await Repository<FavoriteCompilationRepository>().GetItemsCountByCompilationAsync(main.Id));

            CollectionView compilations = await phone.Run(() => phone.Find<CollectionView>(results, l => l.ItemsSource == resultsModel.Compilations));
            // The personal compilations list leaves out the main one.
            Assert.Equal(new[] { "Работа", "Дом" }, await phone.Run(() => phone.Texts(compilations)));
            await phone.Select(compilations, resultsModel.Compilations[1]);
            await phone.Tap((View)await phone.Run(() => phone.FindByText(results, "Добавить")));
            await phone.WaitUntil(() => !resultsModel.IsShowCompilationsControl);
            // The chosen compilation, "Дом", gets all 30 loaded documents, including the earlier
            // favourite, while "Работа" gets none.
            Assert.Equal(30, await Repository<FavoriteCompilationRepository>().GetItemsCountByCompilationAsync(resultsModel.Compilations[1].Id));
            Assert.Equal(0, await Repository<FavoriteCompilationRepository>().GetItemsCountByCompilationAsync(resultsModel.Compilations[0].Id));
        }

        [Fact]
        public async Task OnTheUwpDesktopTheToolbarsHoldTheSearchCommands()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p =>
            {
                // On a UWP desktop the search commands move from title icons to toolbar items.
                p.RuntimePlatform = Device.UWP;
                p.Idiom = TargetIdiom.Desktop;
            });
            (SearchPage page, SearchViewModel viewModel) = await OpenSearch(phone);
            Assert.Equal(new[] { "Сохраненные поиски", "Сохранить поиск" }, page.ToolbarItems.Select(i => i.Text));
            (SearchResultPage results, SearchResultViewModel resultsModel) = await RunSearch(phone, page);
            Assert.Equal(new[] { "Добавить в избранное", "Сохранить поиск", "Обновить" }, results.ToolbarItems.Select(i => i.Text));

            // The first toolbar item marks favourites, which opens the compilations choice as the
            // icon does.
            await phone.Press(results.ToolbarItems[0]);
            await phone.WaitUntil(() => resultsModel.IsShowCompilationsControl);
            // Appending directly loads a second page to 60, so the refresh below can be seen
            // dropping back to 30.
            await phone.Run(() => resultsModel.AppendDocumentsCommand.Execute(null));
            await phone.WaitUntil(() => resultsModel.Documents.Count == 60 && !resultsModel.IsAppend);
            await phone.Press(results.ToolbarItems[2]);
            await phone.WaitUntil(() => resultsModel.Documents.Count == 30 && !resultsModel.IsRefreshing);

            await phone.Back();
            await phone.WaitForScreen<SearchPage>();
            // The search page's first toolbar item opens the saved searches.
            await phone.Press(page.ToolbarItems[0]);
            await phone.WaitForScreen<SearchObjectsPage>();
            Assert.Empty(phone.Crashes);
        }

        /// <summary>
        /// Taps Найти and waits for the first 30 results.
        /// </summary>
        private static async Task<(SearchResultPage, SearchResultViewModel)> RunSearch(Phone phone, SearchPage page)
        {
            await phone.Tap((View)await phone.Run(() => phone.FindByText(page, "Найти")));
            SearchResultPage results = await phone.WaitForScreen<SearchResultPage>();
            var resultsModel = (SearchResultViewModel)results.BindingContext;
            // The first page holds 30 results, and IsRefreshing must be false so the load is
            // finished.
            await phone.WaitUntil(() => resultsModel.Documents.Count == 30 && !resultsModel.IsRefreshing);
            return (results, resultsModel);
        }

        private static async Task<(SearchPage, SearchViewModel)> OpenSearch(Phone phone)
        {
            // The tab is opened by route; the wait makes sure both lists have loaded and the form
            // is idle before a test acts.
            await phone.GoTo("//search");
            var page = await phone.WaitForScreen<SearchPage>();
            var viewModel = (SearchViewModel)page.BindingContext;
            await phone.WaitUntil(() => viewModel.Authorities.Count > 0 && viewModel.DocumentTypes.Count > 0 && !viewModel.IsBusy);
            return (page, viewModel);
        }

        // What the empty results list shows once loaded: the phone stand-in renders no EmptyView,
        // so this reads the property its label binds to.
        private static string EmptyText(SearchResultPage results)
        {
            var viewModel = (SearchResultViewModel)results.BindingContext;
            // Returns null while loading or once results exist, so WaitUntil keeps polling until a
            // load has finished empty.
            return viewModel.IsRefreshing || viewModel.Documents.Any() ? null : viewModel.EmptyDocsListText;
        }

        private static Image TitleIcon(Phone phone, Page page, ICommand command)
        {
            // Title icons are told apart by the exact command instance on their tap recognizer.
            return phone.Find<Image>(page, i => i.GestureRecognizers.OfType<TapGestureRecognizer>().Any(t => t.Command == command));
        }

        private static List<DatePeriodElement> Periods(Phone phone, Page page)
        {
            // The tests rely on this order: sign, publication, then registration date.
            return phone.Descendants(page).OfType<DatePeriodElement>().ToList();
        }

        /// <summary>
        /// Types the text into the visible entry with this placeholder. Call on the main thread.
        /// </summary>
        private static void SetEntry(Phone phone, Page page, string placeholder, string text)
        {
            phone.Find<Entry>(page, entry => entry.Placeholder == placeholder).Text = text;
        }

        private static T Repository<T>() where T : class
        {
            // Tests seed and read the same repositories the app resolves through
            // DependencyService.
            return DependencyService.Get<T>();
        }

        private static Task<JArray> Get(string path)
        {
            // The path is appended to the portal's base address, and the reply is read as a JSON
            // array.
            return AppFixture.AskPortalAsync<JArray>("http://docs-test.example/" + path);
        }

        /// <summary>
        /// Makes requests fail (HttpClient's proxy becomes a closed loopback port) and gives the
        /// proxy to restore.
        /// </summary>
        private static IWebProxy Offline()
        {
            // The predicate matches every URI, so all requests fail until the returned proxy is
            // put back.
            return AppFixture.FailRequests(uri => true);
        }
    }
}
