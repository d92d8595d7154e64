/*
 * Drives the app's document screen on a simulated Phone and checks the card labels and copying,
 * paged page images and the full-screen view, the text page, PDF and share launches, and the
 * favourite star with its compilation overlays. Each test starts its own app through the shared
 * fixture and opens a document in one of two ways: by tapping a row in a list, or by going to a
 * "document?number=" route. It then waits in Loaded until the view model reports the document
 * loaded and no refresh running. Star, Overlay and Press find controls by structure or text.
 * LinkedCompilations reads the stored favourite-to-compilation links, so assertions check saved
 * state and not only the screen. Every test asserts that the phone recorded no crashes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Architect.MobileApp.Controls;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services.Repositories;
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
    /// The document screen: card, pages, text, favourites with compilations, PDF, share, copy.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DocumentTests
    {
        // Bank of Russia: 23 pages, a text, a name over 150 characters.
        private const string Long = "0001202612180037";
        // President's order: 1 page, no text.
        private const string Short = "0001202612170002";

        /// <summary>
        /// Collection-wide fixture; each test calls it to start a fresh app on its own Phone.
        /// </summary>
        private readonly AppFixture _app;

        public DocumentTests(AppFixture app)
        {
            _app = app;
        }

        [Fact]
        public async Task CardFromTheListCutsTheNameExpandsAndCopiesWithToasts()
        {
            using Phone phone = await _app.StartAppAsync();
            BlockPage block = await OpenPresidentBlock(phone);
            var blockModel = (BlockViewModel)block.BindingContext;
            // The block lists several documents, so the short-number document has to be picked out
            // by its EoNumber rather than taken as the first row.
            Assert.True(await phone.Run(() => blockModel.Documents.Count) > 1);
            Document listed = await phone.Run(() => blockModel.Documents.First(d => d.EoNumber == Short));
            // The row is found by its binding context, not by its text; tapping it pushes the
            // document page, so Loaded is called without a number and accepts whatever document
            // page appears.
            await phone.Tap(await phone.Run(() => phone.FindByContext(block, listed)));
            (DocumentPage page, DocumentViewModel model) = await Loaded(phone);

            string name = listed.ComplexName;
            Assert.Equal(Short, model.Document.EoNumber);
            // The listed name is under 150 characters, yet ShortName still ends in "..." after the
            // whole name.
            Assert.Equal(name + "...", model.ShortName);
            string date = listed.PublishDateShort.Value.ToString("dd.MM.yyyy");
            // Skip(1) drops the first text on the page, the title-bar caption. The card's labels
            // then follow in order: name, date in dd.MM.yyyy form, number.
            Assert.Equal(new[] { model.ShortName, date, Short }, await phone.Run(() => phone.Texts(page).Skip(1).ToList()));

            // Tapping the shortened name copies the full ComplexName to the clipboard, not the
            // shortened text.
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(page, model.ShortName)));
            Assert.Equal(name, await Clipboard.GetTextAsync());
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(page, date)));
            Assert.Equal(date, await Clipboard.GetTextAsync());
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(page, Short)));
            Assert.Equal(Short, await Clipboard.GetTextAsync());
            // Toasts arrive asynchronously, so the test waits for all three before checking that
            // their order matches the three taps.
            await phone.WaitUntil(() => phone.Toasts.Count == 3);
            Assert.Equal(new[] { "Название скопировано в буфер", "Дата скопирована в буфер", "Номер скопирован в буфер" }, phone.Toasts);

            // A name over 150 characters is cut; the arrow shows the whole of it.
            (page, model) = await Open(phone, Long);
            Assert.True(model.Document.ComplexName.Length > 150);
            // The cut keeps exactly the first 150 characters: a 180-character name gives a
            // 153-character ShortName.
            Assert.Equal(model.Document.ComplexName.Substring(0, 150) + "...", model.ShortName);
            // The arrow is the last Image in the only horizontal StackLayout with exactly four
            // children; a change to that row's layout breaks this lookup.
            Image arrow = await phone.Run(() => phone.Find<StackLayout>(page, s => s.Orientation == StackOrientation.Horizontal && s.Children.Count == 4).Children.OfType<Image>().Last());
            await phone.Tap(arrow);
            // After the tap the full name replaces the shortened one, and the arrow hides itself.
            IReadOnlyList<string> texts = await phone.Run(() => phone.Texts(page));
            Assert.Contains(model.Document.ComplexName, texts);
            Assert.DoesNotContain(model.ShortName, texts);
            Assert.False(await phone.Run(() => arrow.IsVisible));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task UnknownNumberLeavesTheCardHidden()
        {
            using Phone phone = await _app.StartAppAsync();
            await phone.GoTo("document?number=0000000000000000");
            DocumentPage page = await phone.WaitForScreen<DocumentPage>();
            var model = (DocumentViewModel)page.BindingContext;
            // Assertions wait until the failed load has finished refreshing; checking earlier
            // could pass only because nothing had arrived yet.
            await phone.WaitUntil(() => !model.IsRefreshing);

            Assert.False(model.IsDocumentLoaded);
            // Only the title caption is left, so no card label is shown for a number the service
            // does not know.
            Assert.Equal(new[] { "ДОКУМЕНТ" }, await phone.Run(() => phone.Texts(page)));
            // The title view holds no tappable image, so the star is not offered without a loaded
            // document.
            Assert.Null(await phone.Run(() => phone.Find<Image>(Shell.GetTitleView(page), i => i.GestureRecognizers.Any())));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task PagesComeTenAtATimeUpToPagesCountAndOpenFullScreen()
        {
            using Phone phone = await _app.StartAppAsync();
            (DocumentPage page, DocumentViewModel model) = await Open(phone, Long);
            CollectionView images = page.FindByName<CollectionView>("ImagesCollection");
            Guid id = model.Document.Id;
            // Builds the expected image URLs for pages from..to inclusive. For example, Pages(1,
            // 10) yields ten URLs with pageNumber 1 through 10 for this document's Id.
            IEnumerable<string> Pages(int from, int to) => Enumerable.Range(from, to - from + 1)
                .Select(n => $"http://docs-test.example/GetImage?documentId={id}&pageNumber={n}");

            // The rows bind straight to URL strings, and the first load holds exactly ten.
            Assert.Equal(Pages(1, 10), await phone.Run(() => phone.Rows(images).Select(row => row.BindingContext).ToList()));
            // Each threshold event appends the next ten, so 10 becomes 20.
            await phone.Run(() => images.SendRemainingItemsThresholdReached());
            Assert.Equal(Pages(1, 20), model.Images);
            await phone.Run(() => images.SendRemainingItemsThresholdReached());
            // The second event adds pages 21 to 23. The third finds nothing past the document's 23
            // pages and leaves the list at 23.
            await phone.Run(() => images.SendRemainingItemsThresholdReached());
            Assert.Equal(Pages(1, 23), model.Images);
            using (var client = new HttpClient())
            {
                // The URL of the last page really serves a PNG.
                HttpResponseMessage last = await client.GetAsync(model.Images.Last());
                Assert.Equal("image/png", last.Content.Headers.ContentType.MediaType);
            }

            // The third URL is captured before the tap, to compare with what the full-screen page
            // shows.
            string third = model.Images[2];
            await phone.Tap(await phone.Run(() => ((ContentView)phone.Rows(images)[2]).Content));
            FullImagePage full = await phone.WaitForScreen<FullImagePage>();
            var zoom = full.FindByName<PinchZoom>("ZoomControl");
            // PinchZoom wraps a ContentView that wraps the Image; a change to that nesting breaks
            // the casts here.
            Image shown = await phone.Run(() => (Image)((ContentView)zoom.Content).Content);
            Assert.Equal(third, ((UriImageSource)shown.Source).Uri.ToString());
            // Tapping the Frame closes the full-screen page and returns to the same DocumentPage
            // instance, not a new one.
            await phone.Tap(await phone.Run(() => phone.Find<Frame>(full)));
            Assert.Same(page, await phone.WaitForScreen<DocumentPage>());
            await phone.WaitUntil(() => !model.IsRefreshing);
            // Coming back reloads the document, so the image list falls back to its first ten
            // pages.
            Assert.Equal(Pages(1, 10), model.Images);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task DescriptionShowsOnlyWithATextAndOpensItsHtml()
        {
            using Phone phone = await _app.StartAppAsync();
            (DocumentPage page, DocumentViewModel model) = await Open(phone, Long);
            Image description = page.FindByName<Image>("ShowDescriptionBtn");
            // The description button is visible only when the document has a text.
            Assert.True(await phone.Run(() => model.IsDocumentTextExist && description.IsVisible));

            await phone.Tap(description);
            DocumentTextPage textPage = await phone.WaitForScreen<DocumentTextPage>();
            var html = (HtmlWebViewSource)textPage.FindByName<WebView>("webView").Source;
            // The HTML is filled in asynchronously, so the test waits on a phrase from the
            // document's title before checking a paragraph.
            await phone.WaitUntil(() => html.Html.Contains("О порядке осуществления перевода денежных средств"));
            Assert.Contains("<p>В соответствии с законодательством Российской Федерации</p>", html.Html);
            await phone.Back();

            (page, model) = await Open(phone, Short);
            // The short document has no text, so the flag is false and the button is hidden.
            Assert.False(await phone.Run(() => model.IsDocumentTextExist || page.FindByName<Image>("ShowDescriptionBtn").IsVisible));

            // A failed request leaves the placeholder page.
            await phone.GoTo("documenttext?number=0000000000000000");
            textPage = await phone.WaitForScreen<DocumentTextPage>();
            // Nothing signals a failed text request, so a fixed delay gives it time before the
            // placeholder is checked.
            await Task.Delay(500);
            Assert.Contains("Текст отсутствует", ((HtmlWebViewSource)textPage.FindByName<WebView>("webView").Source).Html);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task PdfAndShareReachThePlatform()
        {
            using Phone phone = await _app.StartAppAsync();
            // Long is handled before Short, and both recorded lists below depend on that order.
            foreach (string number in new[] { Long, Short })
            {
                (DocumentPage page, DocumentViewModel model) = await Open(phone, number);
                await phone.Tap(page.FindByName<Image>("GetPdfBtn"));
                await phone.Tap(page.FindByName<Image>("ShareBtn"));
            }

            // Launches records each opened URI in order: the PDF address is built from the
            // document's eoNumber.
            Assert.Equal(new[] { new Uri("http://docs.example/file/pdf?eoNumber=" + Long), new Uri("http://docs.example/file/pdf?eoNumber=" + Short) }, phone.Launches);
            // Shares records the document link for each share, and every share uses the same
            // title.
            Assert.Equal(new[] { "http://docs.example/document/" + Long, "http://docs.example/document/" + Short }, phone.Shares.Select(s => s.Uri));
            Assert.All(phone.Shares, s => Assert.Equal("Поделиться ссылкой", s.Title));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task StarStoresTheFavouriteLinksItToGeneralAndToThePickedCompilations()
        {
            // Declared outside the using block so that the second phone later in this test can
            // reuse them.
            DocumentPage page;
            DocumentViewModel model;
            using (Phone phone = await _app.StartAppAsync())
            {
                // The three personal compilations are written before the document opens, so the
                // overlay lists them in that order.
                var compilations = new CompilationRepository();
                foreach (string name in new[] { "Работа", "Дом", "Налоги" })
                {
                    await compilations.AddItemAsync(new Compilation { Name = name });
                }
                (page, model) = await Open(phone, Long);
                CollectionView list = page.FindByName<CollectionView>("CompilationsCollection");

                // The first star tap stores the favourite and links it to the main compilation
                // only; the overlay then offers the personal ones.
                await phone.Tap(Star(page));
                await phone.WaitUntil(() => model.IsShowCompilationsControl);
                // The favourite is looked up by the document number.
                Favorite favorite = await new FavoriteRepository().GetItemAsync(Long);
                Compilation main = await compilations.GetMainItemAsync();
                Assert.Equal(new[] { main.Id }, await LinkedCompilations(favorite));
                // The overlay's texts are the prompt, the three names in insertion order, then "Не
                // добавлять" while nothing is picked.
                Assert.Equal(new[] { "Документ добавлен в подборку \"Общее\". Добавить документ так же в одну из персональных подборок?", "Работа", "Дом", "Налоги", "Не добавлять" },
                    await phone.Run(() => phone.Texts(Overlay(page, list))));
                Assert.Equal("Удалить из избранного", model.FavoriteText);

                // Copied to a list so that indexes 0 and 2 stay fixed while selections change.
                List<Compilation> personal = model.Compilations.ToList();
                await phone.Select(list, personal[0]);
                await phone.Select(list, personal[2]);
                // Picking at least one compilation changes the button text from "Не добавлять" to
                // "Добавить".
                Assert.Equal("Добавить", model.CompilationsControlButtonText);
                await phone.Tap(await phone.Run(() => (View)phone.FindByText(page, "Добавить")));
                await phone.WaitUntil(() => !model.IsShowCompilationsControl);
                // Links come back main first, then the picks in the order they were made.
                Assert.Equal(new[] { main.Id, personal[0].Id, personal[2].Id }, await LinkedCompilations(favorite));
                Assert.Empty(phone.Crashes);
            }

            // With no personal compilations there is nothing to pick and the button closes.
            using Phone fresh = await _app.StartAppAsync();
            (page, model) = await Open(fresh, Short);
            await fresh.Tap(Star(page));
            await fresh.WaitUntil(() => model.IsShowCompilationsControl);
            // With no personal compilations to offer, the prompt is the short one and the only
            // button is "Закрыть".
            Assert.Equal(new[] { "Документ добавлен в подборку \"Общее\".", "Закрыть" },
                await fresh.Run(() => fresh.Texts(Overlay(page, page.FindByName<CollectionView>("CompilationsCollection")))));
            await fresh.Tap(await fresh.Run(() => (View)fresh.FindByText(page, "Закрыть")));
            await fresh.WaitUntil(() => !model.IsShowCompilationsControl);
            // The favourite ends up with a single link, to the main compilation.
            Assert.Single(await LinkedCompilations(await new FavoriteRepository().GetItemAsync(Short)));
            Assert.Empty(fresh.Crashes);
        }

        [Fact]
        public async Task StarOnAFavouriteAsksHowToRemoveIt()
        {
            using Phone phone = await _app.StartAppAsync();
            await new CompilationRepository().AddItemAsync(new Compilation { Name = "Работа" });
            (DocumentPage page, DocumentViewModel model) = await Open(phone, Long);
            await phone.Tap(Star(page));
            await phone.WaitUntil(() => model.IsShowCompilationsControl);
            // One personal pick plus the main compilation gives this favourite two links.
            await phone.Select(await phone.Run(() => page.FindByName<CollectionView>("CompilationsCollection")), model.Compilations[0]);
            await Press(phone, page, "Добавить");
            Favorite favorite = await new FavoriteRepository().GetItemAsync(Long);
            Compilation main = await new CompilationRepository().GetMainItemAsync();

            // Anything but "all" or "onlyuser" only closes.
            await phone.Tap(Star(page));
            await phone.WaitUntil(() => model.IsShowRemoveCompilationsControl);
            // While personal links exist, the removal prompt offers three choices: remove from all
            // compilations, remove from personal ones only, and "Отмена".
            Assert.Equal(new[] { "Удалить документ из всех подборок или только из персональных?", "Удалить из всех подборок", "Удалить только из персональных", "Отмена" },
                await phone.Run(() => phone.Texts(Overlay(page, (Element)phone.FindByText(page, "Отмена")))));
            await Press(phone, page, "Отмена");
            await phone.WaitUntil(() => !model.IsShowRemoveCompilationsControl);
            // "Отмена" keeps both links.
            Assert.Equal(2, (await LinkedCompilations(favorite)).Count);

            await phone.Tap(Star(page));
            await Press(phone, page, "Удалить только из персональных");
            await phone.WaitUntil(() => !model.IsShowRemoveCompilationsControl);
            // Removing only personal links keeps the favourite and its main link, so the star
            // still reads as a favourite.
            Assert.Equal(new[] { main.Id }, await LinkedCompilations(favorite));
            Assert.True(model.IsFavoriteDocument);
            Assert.Equal("Удалить из избранного", model.FavoriteText);

            await phone.Tap(Star(page));
            await phone.WaitUntil(() => model.IsShowRemoveCompilationsControl);
            // With only the main link left, the prompt drops the "personal only" choice.
            Assert.Equal(new[] { "Удалить документ из всех подборок?", "Удалить из всех подборок", "Отмена" },
                await phone.Run(() => phone.Texts(Overlay(page, (Element)phone.FindByText(page, "Отмена")))));
            await Press(phone, page, "Удалить из всех подборок");
            await phone.WaitUntil(() => !model.IsShowRemoveCompilationsControl);
            // The favourite row is gone. The earlier Favorite object still holds its Id, so the
            // links can be checked to be gone too.
            Assert.Null(await new FavoriteRepository().GetItemAsync(Long));
            Assert.Empty(await LinkedCompilations(favorite));
            Assert.False(model.IsFavoriteDocument);
            Assert.Equal("Добавить в избранное", model.FavoriteText);
            // The star's FontImageSource glyph is checked after full removal.
            Assert.Equal("\ue83a", ((FontImageSource)Star(page).Source).Glyph);

            // Starred again, the earlier picks are gone.
            await phone.Tap(Star(page));
            await phone.WaitUntil(() => model.IsShowCompilationsControl);
            // Starring again starts with an empty selection, so the button falls back to "Не
            // добавлять".
            Assert.Empty(page.FindByName<CollectionView>("CompilationsCollection").SelectedItems);
            Assert.Equal("Не добавлять", model.CompilationsControlButtonText);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task BlockAndSearchResultStarsFollowTheDocumentWithoutAReload()
        {
            using Phone phone = await _app.StartAppAsync();
            // The block page is opened first and its view model kept, so its list can be watched
            // after navigating elsewhere.
            BlockPage block = await OpenPresidentBlock(phone);
            var blockModel = (BlockViewModel)block.BindingContext;
            await phone.GoTo("//search");
            // The search object is serialized to JSON and URL-escaped into the route's query.
            await phone.GoTo("searchresult?search=" + Uri.EscapeDataString(JsonConvert.SerializeObject(new SearchObject { Block = "president" })));
            SearchResultPage results = await phone.WaitForScreen<SearchResultPage>();
            var resultsModel = (SearchResultViewModel)results.BindingContext;
            await phone.WaitUntil(() => resultsModel.Documents.Count > 1 && !resultsModel.IsRefreshing);
            Document found = resultsModel.Documents.First(d => d.EoNumber == Short);
            await phone.Tap(await phone.Run(() => phone.FindByContext(results, found)));
            (DocumentPage page, DocumentViewModel model) = await Loaded(phone);

            await phone.Tap(Star(page));
            // Starring on the document page flips IsFavorite on the matching Document in both
            // lists, so Short appears twice, once per list, with no reload.
            await phone.WaitUntil(() => blockModel.Documents.Concat(resultsModel.Documents).Where(d => d.IsFavorite).Select(d => d.EoNumber).SequenceEqual(new[] { Short, Short }));
            View row = await phone.Run(() => phone.FindByContext(results, found));
            // The result row now shows exactly one FontImageSource image.
            Assert.Equal(1, await phone.Run(() => phone.Descendants(row).OfType<Image>().Count(i => i.Source is FontImageSource)));

            // The add overlay is closed first; the next star tap then opens the removal prompt.
            await Press(phone, page, "Закрыть");
            await phone.Tap(Star(page));
            await Press(phone, page, "Удалить из всех подборок");
            await phone.WaitUntil(() => !blockModel.Documents.Any(d => d.IsFavorite) && !resultsModel.Documents.Any(d => d.IsFavorite));
            // Removal updates both lists without leaving the document page.
            Assert.Same(page, phone.Screen);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public async Task UwpToolbarHoldsTheDocumentsItemsAndImageTapsDoNothing()
        {
            using Phone phone = await _app.StartAppAsync(setUp: p => p.RuntimePlatform = Device.UWP);
            (DocumentPage page, DocumentViewModel model) = await Open(phone, Long);
            // Long has a text, so the UWP toolbar includes "Описание" between PDF and share.
            Assert.Equal(new[] { "Добавить в избранное", "Скачать PDF", "Описание", "Поделиться" }, page.ToolbarItems.Select(i => i.Text));

            // Index 1 is the PDF item; it launches the same PDF address as the image button.
            await phone.Press(page.ToolbarItems[1]);
            Assert.Equal(new Uri("http://docs.example/file/pdf?eoNumber=" + Long), Assert.Single(phone.Launches));
            // Index 0 is the favourite item, and its text flips once the favourite is stored.
            await phone.Press(page.ToolbarItems[0]);
            await phone.WaitUntil(() => page.ToolbarItems[0].Text == "Удалить из избранного");
            await Press(phone, page, "Закрыть");
            await phone.Tap(await phone.Run(() => (View)phone.FindByText(page, model.ShortName)));
            // Tapping the name still copies the full name on UWP.
            Assert.Equal(model.Document.ComplexName, await Clipboard.GetTextAsync());
            CollectionView images = page.FindByName<CollectionView>("ImagesCollection");
            await phone.Tap(await phone.Run(() => ((ContentView)phone.Rows(images)[0]).Content));
            // Nothing can be awaited for an action that does not happen, so a fixed delay lets any
            // navigation show before checking that the screen did not change.
            await Task.Delay(300);
            Assert.Same(page, phone.Screen);

            // The text page and back: the toolbar is built again for the new check.
            await phone.Press(page.ToolbarItems[2]);
            // Index 2 is "Описание", which opens the text page.
            await phone.WaitForScreen<DocumentTextPage>();
            await phone.Back();
            await phone.WaitForScreen<DocumentPage>();
            await phone.WaitUntil(() => !model.IsRefreshing);
            // After returning, the toolbar is rebuilt and its first item reflects the stored
            // favourite.
            Assert.Equal(new[] { "Удалить из избранного", "Скачать PDF", "Описание", "Поделиться" }, page.ToolbarItems.Select(i => i.Text));

            (page, model) = await Open(phone, Short);
            // Short has no text, so the toolbar has three items.
            Assert.Equal(new[] { "Добавить в избранное", "Скачать PDF", "Поделиться" }, page.ToolbarItems.Select(i => i.Text));
            // Copying on UWP raised no toast.
            Assert.Empty(phone.Toasts);
            Assert.Empty(phone.Crashes);
        }

        /// <summary>
        /// Needs the home page to be the current screen, or the cast throws. Taps "Президент" and
        /// waits until the block page has documents and has finished refreshing.
        /// </summary>
        private static async Task<BlockPage> OpenPresidentBlock(Phone phone)
        {
            var home = (HomePage)phone.Screen;
            await phone.Tap((View)await phone.WaitFor(() => phone.FindByText(home, "Президент")));
            BlockPage block = await phone.WaitForScreen<BlockPage>();
            var model = (BlockViewModel)block.BindingContext;
            await phone.WaitUntil(() => model.Documents.Any() && !model.IsRefreshing);
            return block;
        }

        private static async Task<(DocumentPage, DocumentViewModel)> Open(Phone phone, string number)
        {
            await phone.GoTo("document?number=" + number);
            // Passing the number makes Loaded wait for this document, so a document page already
            // on screen is not mistaken for it.
            return await Loaded(phone, number);
        }

        private static async Task<(DocumentPage, DocumentViewModel)> Loaded(Phone phone, string number = null)
        {
            // With a null number the comparison is against the page's own Number, so any document
            // page matches. With "0001202612180037", the page matches only once its model's Number
            // equals that value.
            DocumentPage page = await phone.WaitFor(() => phone.Screen is DocumentPage shown
                && ((DocumentViewModel)shown.BindingContext).Number == (number ?? ((DocumentViewModel)shown.BindingContext).Number) ? shown : null);
            var model = (DocumentViewModel)page.BindingContext;
            // The document counts as ready only when it is loaded and no refresh is running.
            await phone.WaitUntil(() => model.IsDocumentLoaded && !model.IsRefreshing);
            return (page, model);
        }

        private static Image Star(DocumentPage page)
        {
            // Assumes the title view is a StackLayout whose first Image is the star.
            return ((StackLayout)Shell.GetTitleView(page)).Children.OfType<Image>().First();
        }

        private static Element Overlay(DocumentPage page, Element inside)
        {
            Element overlay = inside;
            // Walks up the parents until the next parent is an AbsoluteLayout and returns that
            // child, the overlay panel. Without such an ancestor, Parent eventually becomes null
            // and the loop throws.
            while (!(overlay.Parent is AbsoluteLayout))
            {
                overlay = overlay.Parent;
            }
            return overlay;
        }

        private static async Task Press(Phone phone, DocumentPage page, string button)
        {
            // Waits for a view with the given text to appear, then taps it.
            await phone.Tap(await phone.WaitFor(() => (View)phone.FindByText(page, button)));
        }

        private static async Task<List<int>> LinkedCompilations(Favorite favorite)
        {
            // Returns the compilation ids in the order the repository gives them, which the
            // assertions rely on.
            return (await new FavoriteCompilationRepository().GetItemsByFavoriteAsync(favorite.Id)).Select(link => link.CompilationId).ToList();
        }
    }
}
