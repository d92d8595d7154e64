/*
 * Drives the document screen: it loads a document by Number from the API, pages its page images in
 * batches of ten, and manages the document's favourite state in local repositories.
 * ExecuteRefreshImagesCommand fills Document, MainCompilation, Favorite and the non-main
 * Compilations. The favourite, copy, share and navigation commands read those values, so they
 * depend on a refresh having run first. Adding a favourite stores a Favorite linked to the main
 * compilation, then shows a control where the user may also link it to personal compilations.
 * Removing asks whether to drop all links or only the personal ones, and both paths broadcast a
 * "Favorite" message through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Services.ApiConnectors;
using Architect.MobileApp.Services.Helpers;
using Architect.MobileApp.Services.Repositories;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class DocumentViewModel : BaseViewModel
    {
        /// <summary>
        /// Each repository and connector property resolves its service through DependencyService on
        /// every access instead of holding an instance.
        /// </summary>
        private DocumentApiConnector _documentApiConnector => DependencyService.Get<DocumentApiConnector>();
        private FavoriteRepository _favoriteRepository => DependencyService.Get<FavoriteRepository>();
        private FavoriteCompilationRepository _favoriteCompilationRepository => DependencyService.Get<FavoriteCompilationRepository>();
        private CompilationRepository _compilationRepository => DependencyService.Get<CompilationRepository>();
        /// <summary>
        /// Document number that the refresh uses to fetch the document, its text flag and its
        /// favourite record.
        /// </summary>
        private string _number;
        public string Number 
        { 
            get => _number; 
            set => SetProperty(ref _number, value);
        }

        private Document document;
        public Document Document 
        {
            get => document;
            set => SetProperty(ref document, value);
        }

        public Command AppendImagesCommand { get; set; }
        public Command InitCommand { get; set; }
        public Command RefreshImagesCommand { get; set; }
        public Command ImageTapCommand { get; set; }
        public Command FavoriteCommand { get; set; }
        public Command GetPdfCommand { get; set; }
        public Command ShowDescriptionCommand { get; set; }
        public Command ShareCommand { get; set; }
        public Command HideCompilationsControlCommand { get; set; }
        public Command HideRemoveCompilationsControlCommand { get; set; }
        public Command ChangeCompilationsControlTextCommand { get; set; }
        public Command ExpandCardCommand { get; set; }
        public Command CopyNameToClipboardCommand { get; set; }
        public Command CopyNumberToClipboardCommand { get; set; }
        public Command CopyDateToClipboardCommand { get; set; }

        public ObservableRangeCollection<string> Images { get; set; }
        public ObservableRangeCollection<Compilation> Compilations { get; set; }

        /// <summary>
        /// Compilation marked as main, filled by the refresh; removal and the removal prompt
        /// compare link ids against it to tell the main link from personal ones.
        /// </summary>
        private Compilation MainCompilation { get; set; }

        /// <summary>
        /// One-based batch index for page images: batch n covers document pages (n-1)*10+1 through
        /// n*10.
        /// </summary>
        private int imagesPageNumber = 1;
        public int ImagesPageNumber 
        { 
            get => imagesPageNumber; 
            set => SetProperty(ref imagesPageNumber, value); 
        }

        private bool isRefreshing;
        public bool IsRefreshing 
        { 
            get => isRefreshing; 
            set => SetProperty(ref isRefreshing, value);
        }

        private string shortName = string.Empty;
        public string ShortName
        {
            get => shortName;
            set => SetProperty(ref shortName, value);
        }

        private bool isCardExpanded;
        public bool IsCardExpanded
        {
            get => isCardExpanded;
            set => SetProperty(ref isCardExpanded, value);
        }

        private Favorite favorite;
        public Favorite Favorite 
        { 
            get => favorite;
            set => SetProperty(ref favorite, value);
        }

        private bool isDocumentTextExist;
        public bool IsDocumentTextExist
        {
            get => isDocumentTextExist;
            set => SetPropertyNoCheck(ref isDocumentTextExist, value);
        }

        private bool isDocumentLoaded;
        public bool IsDocumentLoaded 
        { 
            get => isDocumentLoaded; 
            set => SetProperty(ref isDocumentLoaded, value); 
        }

        private bool isFavoriteDocument;
        public bool IsFavoriteDocument 
        { 
            get => isFavoriteDocument;
            set => SetProperty(ref isFavoriteDocument, value);
        }

        public ObservableCollection<object> SelectedCompilations { get; set; }

        /// <summary>
        /// SetNewFavoriteIconSource replaces this as a whole object, so bindings see a new
        /// instance.
        /// </summary>
        private FontImageSource favoriteIconFontSource = new FontImageSource();
        public FontImageSource FavoriteIconFontSource
        {
            get => favoriteIconFontSource;
            set => SetProperty(ref favoriteIconFontSource, value);
        }

        private string favoriteText = string.Empty;
        public string FavoriteText 
        { 
            get => favoriteText; 
            set => SetProperty(ref favoriteText, value);
        }

        private bool isShowCompilationsControl;
        public bool IsShowCompilationsControl
        {
            get => isShowCompilationsControl;
            set => SetProperty(ref isShowCompilationsControl, value);
        }

        private bool isShowRemoveCompilationsControl;
        public bool IsShowRemoveCompilationsControl
        {
            get => isShowRemoveCompilationsControl;
            set => SetProperty(ref isShowRemoveCompilationsControl, value);
        }

        private bool isPersonalUserCompilationsExist;
        public bool IsPersonalUserCompilationsExist
        {
            get => isPersonalUserCompilationsExist;
            // Choosing the removal prompt here keeps it in step with the flag. One wording offers
            // removal from personal compilations only, and the other asks only about all
            // compilations; the text is set before the flag is stored.
            set
            {
                RemoveCompilationControlHeaderText = value ? "Удалить документ из всех подборок или только из персональных?" : "Удалить документ из всех подборок?";
                SetProperty(ref isPersonalUserCompilationsExist, value);
            }
        }

        /// <summary>
        /// Starts with the wording used when no personal compilations exist.
        /// </summary>
        private string removeCompilationControlHeaderText = "Удалить документ из всех подборок?";
        public string RemoveCompilationControlHeaderText
        {
            get => removeCompilationControlHeaderText;
            set => SetProperty(ref removeCompilationControlHeaderText, value);
        }

        private bool isUserCompilationsExist;
        public bool IsUserCompilationsExist
        {
            get => isUserCompilationsExist;
            set => SetProperty(ref isUserCompilationsExist, value);
        }

        private string compilationsControlHeaderText = string.Empty;
        public string CompilationsControlHeaderText
        {
            get => compilationsControlHeaderText;
            set => SetProperty(ref compilationsControlHeaderText, value);
        }

        private string compilationsControlButtonText = string.Empty;
        public string CompilationsControlButtonText
        {
            get => compilationsControlButtonText;
            set => SetProperty(ref compilationsControlButtonText, value);
        }




        /// <summary>
        /// The button starts with its nothing-selected text, matching what
        /// ExecuteChangeCompilationsControlTextCommand sets for an empty selection.
        /// </summary>
        public DocumentViewModel()
        {
            Compilations = new ObservableRangeCollection<Compilation>();
            SelectedCompilations = new ObservableCollection<object>();
            Images = new ObservableRangeCollection<string>();
            Title = "ДОКУМЕНТ";
            CompilationsControlButtonText = "Не добавлять";

            InitCommand = new Command(() => ExecuteInitCommand());
            AppendImagesCommand = new Command(() => ExecuteAppendImagesCommand());
            RefreshImagesCommand = new Command(async () => await ExecuteRefreshImagesCommand());
            FavoriteCommand = new Command(async () => await ExecuteFavoriteCommand());
            GetPdfCommand = new Command(async () => await ExecuteGetPdfCommand());
            ShowDescriptionCommand = new Command(async () => await ExecuteShowDescriptionCommand());
            ShareCommand = new Command(async () => await ExecuteShareCommand());
            HideCompilationsControlCommand = new Command(async () => await ExecuteHideCompilationsControlCommand());
            ChangeCompilationsControlTextCommand = new Command(() => ExecuteChangeCompilationsControlTextCommand());
            ExpandCardCommand = new Command(() => ExecuteExpandCardCommand());
            CopyNameToClipboardCommand = new Command(async () => await ExecuteCopyNameToClipboardCommand());
            CopyNumberToClipboardCommand = new Command(async () => await ExecuteCopyNumberToClipboardCommand());
            CopyDateToClipboardCommand = new Command(async () => await ExecuteCopyDateToClipboardCommand());

            // These two commands take a parameter from the view: an image path, and a removal type
            // of "all" or "onlyuser".
            ImageTapCommand = new Command<string>(async(string imagePath) => await ExecuteImageTapCommand(imagePath));
            HideRemoveCompilationsControlCommand = new Command<string>(async (string type) => await ExecuteHideRemoveCompilationsControlCommand(type));
        }

        /// <summary>
        /// Only raises IsRefreshing; ExecuteRefreshImagesCommand lowers it again in its finally
        /// block.
        /// </summary>
        private void ExecuteInitCommand()
        {
            try
            {
                IsRefreshing = true;
            }
            catch (Exception)
            {
            }
        }

        private async Task ExecuteGetPdfCommand()
        {
            await Launcher.OpenAsync(new Uri($"http://docs.example/file/pdf?eoNumber={Document.EoNumber}"));
        }

        private async Task ExecuteShowDescriptionCommand()
        {
            // The document number is escaped before being placed in the route query.
            await Shell.Current.GoToAsync($"documenttext?number={Uri.EscapeDataString(Document.EoNumber)}");
        }

        private async Task ExecuteImageTapCommand(string imagePath)
        {
            // On UWP a tap does nothing; on other platforms the escaped path is passed to the
            // full-image route.
            if (Device.RuntimePlatform != "UWP")
                await Shell.Current.GoToAsync($"fullimage?image={Uri.EscapeDataString(imagePath)}");
        }

        private async Task ExecuteShareCommand()
        {
            // The IsBusy guard drops repeated taps while the share sheet is pending; any failure
            // is swallowed and IsBusy is reset either way.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                string uri = $"http://docs.example/document/{Document.EoNumber}";

                await Share.RequestAsync(new ShareTextRequest
                {
                    Uri = uri,
                    Title = "Поделиться ссылкой"
                });
            }
            catch (Exception)
            {
            }

            IsBusy = false;
        }

        /// <summary>
        /// Reloads everything for _number in this order: document, text flag, main compilation,
        /// favourite state, short name, non-main compilations, then the first batch of images. An
        /// exception is logged and skips the remaining steps, and IsRefreshing is always cleared.
        /// </summary>
        private async Task ExecuteRefreshImagesCommand()
        {
            try
            {
                Document = await _documentApiConnector.GetDocumentAsync(_number);
                IsDocumentTextExist = await _documentApiConnector.IsDocumentTextExistsAsync(_number);

                MainCompilation = await _compilationRepository.GetMainItemAsync();

                // False when the connector returns no document.
                IsDocumentLoaded = Document != null;

                Favorite = await _favoriteRepository.GetItemAsync(_number);
                // A stored favourite for this number picks the remove wording with a filled star;
                // no favourite picks the add wording with an outlined star.
                IsFavoriteDocument = Favorite != null;
                if (IsFavoriteDocument)
                {
                    FavoriteText = "Удалить из избранного";
                    SetNewFavoriteIconSource(IconsHelper.StarIcon);
                }
                else
                {
                    FavoriteText = "Добавить в избранное";
                    SetNewFavoriteIconSource(IconsHelper.StarBorderedIcon);
                }

                // Keeps at most the first 150 characters and always appends "...". A 200-character
                // name gives its first 150 characters plus "...", and a 40-character name gives
                // all 40 plus "...".
                ShortName = $"{Document.ComplexName.Substring(0, Document.ComplexName.Length <= 150 ? Document.ComplexName.Length : 150)}...";

                Compilations.Clear();
                IList<Compilation> allCompilations = await _compilationRepository.GetItemsAsync();
                // The main compilation is excluded, so Compilations holds only those the user can
                // choose as personal.
                Compilations.AddRange(allCompilations.Where(cmp => !cmp.IsMain));

                // Resetting to batch 1 makes LoadImages clear the old images before requesting
                // pages 1 to 10.
                ImagesPageNumber = 1;
                LoadImages();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Appends the next batch of ten pages to the current images. The batch number is advanced
        /// even when LoadImages returns without adding anything.
        /// </summary>
        private void ExecuteAppendImagesCommand()
        {
            try
            {
                ImagesPageNumber++;
                LoadImages();
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }
        }

        private void ExecuteExpandCardCommand()
        {
            IsCardExpanded = true;
        }

        private async Task ExecuteCopyNameToClipboardCommand()
        {
            await Clipboard.SetTextAsync(Document.ComplexName);
        }

        private async Task ExecuteCopyNumberToClipboardCommand()
        {
            await Clipboard.SetTextAsync(Document.EoNumber);
        }

        private async Task ExecuteCopyDateToClipboardCommand()
        {
            // PublishDateShort must have a value; the text has a two-digit day and month and a
            // four-digit year, separated by dots.
            await Clipboard.SetTextAsync(Document.PublishDateShort.Value.ToString("dd.MM.yyyy"));
        }


        /// <summary>
        /// Keeps the button label in step with the selection: the "add" label when anything is
        /// selected, the "don't add" label when nothing is.
        /// </summary>
        private void ExecuteChangeCompilationsControlTextCommand()
        {
            if (SelectedCompilations.Any())
                CompilationsControlButtonText = "Добавить";
            else
                CompilationsControlButtonText = "Не добавлять";
        }

        /// <summary>
        /// Links the current Favorite to each selected compilation, then hides the control; with
        /// nothing selected it only hides it. Favorite here is the one ExecuteFavoriteCommand
        /// created before showing this control.
        /// </summary>
        private async Task ExecuteHideCompilationsControlCommand()
        {
            if (SelectedCompilations.Any())
            {
                // Selected items arrive as object and are cast back to Compilation.
                foreach (var sc in SelectedCompilations.Select(sc =>  sc as Compilation))
                {
                    await _favoriteCompilationRepository.AddItemAsync(new FavoriteCompilation
                    {
                        FavoriteId = Favorite.Id,
                        CompilationId = sc.Id
                    });
                }
            }

            IsShowCompilationsControl = false;
        }

        private async Task ExecuteHideRemoveCompilationsControlCommand(string type)
        {
            // "all" deletes every compilation link, then the favourite itself, and resets the
            // star. "onlyuser" deletes only links whose compilation is not MainCompilation and
            // keeps the favourite. Any other value deletes nothing, but the message is still sent
            // and the control hidden.
            if (type == "all" || type == "onlyuser")
            {
                // The favourite is looked up again by document number instead of being taken from
                // the Favorite property.
                var favorite = await _favoriteRepository.GetItemAsync(Document.EoNumber);
                if (favorite != null)
                {
                    var compilations = await _favoriteCompilationRepository.GetItemsByFavoriteAsync(favorite.Id);
                    foreach (var compilation in compilations)
                    {
                        if (type == "all" || (type == "onlyuser" && compilation.CompilationId != MainCompilation.Id))
                            await _favoriteCompilationRepository.DeleteItemAsync(compilation.Id);
                    }
                    if (type == "all")
                    {
                        await _favoriteRepository.DeleteItemAsync(favorite.Id);
                        FavoriteText = "Добавить в избранное";
                        SetNewFavoriteIconSource(IconsHelper.StarBorderedIcon);
                        IsFavoriteDocument = false;
                    }
                }
            }
            
            MessagingCenter.Send(this, "Favorite");
            IsShowRemoveCompilationsControl = false;
        }

        /// <summary>
        /// On a favourite, asks how to remove it instead of removing at once. Otherwise creates the
        /// favourite, links it to the main collection and offers personal collections. Errors are
        /// logged, and IsBusy is always reset afterwards.
        /// </summary>
        private async Task ExecuteFavoriteCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (IsFavoriteDocument)
                {
                    // Nothing is deleted here; removal waits for
                    // ExecuteHideRemoveCompilationsControlCommand. This branch only sets the
                    // prompt, depending on whether any link points to a compilation other than
                    // MainCompilation.
                    Favorite favorite = await _favoriteRepository.GetItemAsync(Document.EoNumber);
                    var favoriteCompilations = await _favoriteCompilationRepository.GetItemsByFavoriteAsync(favorite.Id);

                    IsPersonalUserCompilationsExist = favoriteCompilations.Any(fvc => fvc.CompilationId != MainCompilation.Id);
                    IsShowRemoveCompilationsControl = true;
                }
                else
                {
                    Favorite = new Favorite
                    {
                        DocumentNumber = Document.EoNumber,
                        DocumentName = Document.TextTitle,
                        DocumentDate = Document.PublishDateShort.Value
                    };
                    await _favoriteRepository.AddItemAsync(Favorite);

                    // The main compilation is fetched again here instead of read from
                    // MainCompilation.
                    Compilation mainCompilation = await _compilationRepository.GetMainItemAsync();
                    await _favoriteCompilationRepository.AddItemAsync(new FavoriteCompilation
                    {
                        FavoriteId = Favorite.Id,
                        CompilationId = mainCompilation.Id
                    });

                    // Clearing the selection stops choices from an earlier add from being linked
                    // again.
                    SelectedCompilations.Clear();

                    FavoriteText = "Удалить из избранного";
                    SetNewFavoriteIconSource(IconsHelper.StarIcon);
                    IsFavoriteDocument = true;

                    IsShowCompilationsControl = true;
                    // With no personal compilations to offer, the header keeps only the
                    // main-compilation sentence and the button gets a close label.
                    IsUserCompilationsExist = Compilations.Any();
                    CompilationsControlHeaderText = "Документ добавлен в подборку \"Общее\".";
                    if (IsUserCompilationsExist)
                        CompilationsControlHeaderText += " Добавить документ так же в одну из персональных подборок?";
                    else
                        CompilationsControlButtonText = "Закрыть";

                    MessagingCenter.Send(this, "Favorite");
                }
            }
            catch (Exception ex)
            {
                LogService.LogError(ex);
            }

            IsBusy = false;
        }


        /// <summary>
        /// Appends page images for the current batch. With 15 pages, batch 1 asks for pages 1–10
        /// and batch 2 asks for 11–15, because lastPage is capped at PagesCount. Batch 3 starts at
        /// 21, which is more than 15, so it adds nothing. Batch 1 clears the list first, even when
        /// Document is null.
        /// </summary>
        private void LoadImages()
        {
            if (ImagesPageNumber == 1)
                Images.Clear();

            int firstPage = (ImagesPageNumber - 1) * 10 + 1;
            int lastPage = ImagesPageNumber * 10;

            if (Document == null)
                return;

            if (firstPage > Document.PagesCount)
                return;
            else if (lastPage >= Document.PagesCount)
                lastPage = Document.PagesCount;

            List<string> loadedImages = _documentApiConnector.GetDocumentImages(Document.Id, firstPage, lastPage);
            if (Device.RuntimePlatform == "UWP")
                loadedImages.Reverse();

            Images.AddRange(loadedImages, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Builds a new icon from the app's icon font family, toolbar colour and main icon size
        /// resources, using the given glyph characters.
        /// </summary>
        private void SetNewFavoriteIconSource(char[] glyph)
        {
            FavoriteIconFontSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["IconsFontFamily"],
                Color = (OnPlatform<Color>)Application.Current.Resources["ToolbarIconColor"],
                Size = (OnPlatform<double>)Application.Current.Resources["MainIconSize"],
                Glyph = new string(glyph),
            };
        }
    }
}
