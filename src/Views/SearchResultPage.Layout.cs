/*
 * Builds the search result page's visual tree in code. The title bar shows the page title and two
 * tappable icons, and an absolute-layout root stacks the document list under two full-page overlay
 * dialogs. Controls bind by path to the page's BindingContext, so view-model properties and
 * commands drive text, visibility and actions. Styles, glyphs, sizes and colors come from the
 * application-wide resource dictionary through FindResource. Children added later to the root draw
 * on top, so a visible overlay covers the list.
 */
using Architect.MobileApp.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.Models;
using System;
using Architect.MobileApp.Controls;
using Architect.MobileApp.Services.Converters;

namespace Architect.MobileApp.Views
{
    public partial class SearchResultPage : ContentPage
    {
        /// <summary>
        /// These are assigned only inside InitializeComponent and stay null until it has run.
        /// </summary>
        private StackLayout TitleStack;
        private Image FavoriteBtn;
        private Image SaveSearchBtn;
        private CollectionView DocumentsCollection;

        /// <summary>
        /// The converter instances are stored in the page resources and also passed straight to the
        /// panel builders, whose bindings use them directly. The panel order matters: the documents
        /// panel is added first so both overlays sit above it.
        /// </summary>
        private void InitializeComponent()
        {
            var stringToBoolConverter = new StringToBoolConverter();
            var inverseBoolConverter = new InverseBoolConverter();
            Resources = new ResourceDictionary
            {
                { "StringToBoolConverter", stringToBoolConverter },
                { "InverseBoolConverter", inverseBoolConverter }
            };
            this.SetBinding(TitleProperty, "Title");

            TitleStack = new StackLayout { Style = (Style)FindResource("TitleStack") };
            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)FindResource("TitleLabel")
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            TitleStack.Children.Add(titleLabel);

            FavoriteBtn = CreateTitleIcon("MarkFavoriteCommand", "FolderSpecialIcon");
            TitleStack.Children.Add(FavoriteBtn);

            SaveSearchBtn = CreateTitleIcon("ShowAddSearchObjectControlCommand", "PlayListAddIcon");
            TitleStack.Children.Add(SaveSearchBtn);

            Shell.SetTitleView(this, TitleStack);

            var rootLayout = new AbsoluteLayout
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            rootLayout.Children.Add(CreateDocumentsPanel(inverseBoolConverter));
            rootLayout.Children.Add(CreateSaveSearchPanel(stringToBoolConverter));
            rootLayout.Children.Add(CreateCompilationsPanel());

            Content = rootLayout;
        }

        /// <summary>
        /// Returns an icon drawn from a font glyph whose tap runs the command found at commandPath
        /// on the inherited binding context.
        /// </summary>
        private Image CreateTitleIcon(string commandPath, string glyphKey)
        {
            var icon = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            var tapGesture = new TapGestureRecognizer();
            // The command binding sits on the gesture recognizer, not the image, so tapping
            // anywhere on the icon invokes it.
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            icon.GestureRecognizers.Add(tapGesture);

            var iconSource = new FontImageSource();
            // The font family is a dynamic resource and follows later changes to that key, while
            // glyph, color and size are read once here.
            iconSource.SetDynamicResource(FontImageSource.FontFamilyProperty, "IconsFontFamily");
            // Each of these keys must hold an OnPlatform value of the matching type, or the cast
            // throws.
            iconSource.Glyph = (OnPlatform<string>)FindResource(glyphKey);
            iconSource.Color = (OnPlatform<Color>)FindResource("ToolbarIconColor");
            iconSource.Size = (OnPlatform<double>)FindResource("MainIconSize");
            icon.Source = iconSource;
            return icon;
        }

        private View CreateDocumentsPanel(IValueConverter inverseBoolConverter)
        {
            var documentsStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(6)
            };
            // Proportional bounds (0, 0, 1, 1) with all flags make the panel fill the whole root
            // layout.
            AbsoluteLayout.SetLayoutBounds(documentsStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(documentsStack, AbsoluteLayoutFlags.All);
            SetThemeColor(documentsStack, VisualElement.BackgroundColorProperty, "DefaultBackPageColor", "DarkBackPageColor");

            // This grey is fixed and does not switch with the app theme, unlike the other text
            // colors.
            var searchedLabel = new Label
            {
                TextColor = Color.FromRgb(166, 166, 166),
                FontSize = 12
            };
            searchedLabel.SetBinding(Label.TextProperty, "SearchedDocumentsText");
            documentsStack.Children.Add(searchedLabel);

            var refreshView = new RefreshView();
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing");
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshDocumentsCommand");

            DocumentsCollection = new CollectionView();
            DocumentsCollection.ItemTemplate = DocumentTemplate;
            DocumentsCollection.SetBinding(ItemsView.ItemsSourceProperty, "Documents");
            // Appending is driven by scrolling: once the unseen items left at the end drop to this
            // threshold, AppendDocumentsCommand runs to load more.
            DocumentsCollection.RemainingItemsThreshold = 5;
            DocumentsCollection.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, "AppendDocumentsCommand");
            // Selection is single, and picking a document is handled in code-behind rather than
            // through a bound command.
            DocumentsCollection.SelectionChanged += DocumentsCollection_SelectionChanged;
            DocumentsCollection.SelectionMode = SelectionMode.Single;

            var emptyLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
            emptyLabel.SetBinding(Label.TextProperty, "EmptyDocsListText");
            // The inverse converter hides the empty-list message while IsRefreshing is true, so it
            // does not flash during a load.
            emptyLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRefreshing", converter: inverseBoolConverter));
            SetThemeColor(emptyLabel, Label.TextColorProperty, "DefaultTextPageColor", "DarkTextPageColor");
            DocumentsCollection.EmptyView = emptyLabel;

            // Wrapping the collection in the RefreshView gives pull-to-refresh, which runs
            // RefreshDocumentsCommand and shows the spinner from IsRefreshing.
            refreshView.Content = DocumentsCollection;
            documentsStack.Children.Add(refreshView);
            return documentsStack;
        }

        private View CreateSaveSearchPanel(IValueConverter stringToBoolConverter)
        {
            // The overlay's visibility alone decides whether this dialog is shown.
            var overlay = CreateOverlay("IsShowAddSearchObjectControl");

            var dialogStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(6),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                WidthRequest = 300
            };
            SetThemeColor(dialogStack, VisualElement.BackgroundColorProperty, "DefaultBackPageColor", "DarkBackPageColor");

            var questionLabel = new Label
            {
                Text = "Сохранить параметры поиска?",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 16
            };
            SetThemeColor(questionLabel, Label.TextColorProperty, "DefaultTextPageColor", "DarkTextPageColor");
            dialogStack.Children.Add(questionLabel);

            var nameEntry = new CustomEntry();
            // The two-way binding pushes each typed character back to NewSearchObjectName, which
            // the save button's enabled state also reads.
            nameEntry.SetBinding(Entry.TextProperty, "NewSearchObjectName", BindingMode.TwoWay);
            nameEntry.Style = (Style)FindResource("CustomEntryStyle");
            nameEntry.Placeholder = "Название";
            nameEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
            dialogStack.Children.Add(nameEntry);

            dialogStack.Children.Add(new BoxView { Style = (Style)FindResource("BoxViewLine") });

            var cancelButton = new Button
            {
                Text = "Отмена",
                Style = (Style)FindResource("BtnStyle")
            };
            cancelButton.SetBinding(Button.CommandProperty, "HideAddSearchObjectControlCommand");
            dialogStack.Children.Add(cancelButton);

            var saveButton = new ExtendedButton { Text = "Сохранить" };
            saveButton.SetBinding(Button.CommandProperty, "HideAndSaveAddSearchObjectControlCommand");
            // Save stays enabled or disabled according to the converter's result for the current
            // name, re-evaluated whenever the name changes.
            saveButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("NewSearchObjectName", converter: stringToBoolConverter));
            saveButton.Style = (Style)FindResource("BtnStyle");
            dialogStack.Children.Add(saveButton);

            overlay.Content = dialogStack;
            return overlay;
        }

        private View CreateCompilationsPanel()
        {
            // This dialog shows and hides through IsShowCompilationsControl, like the save-search
            // dialog but on its own flag.
            var overlay = CreateOverlay("IsShowCompilationsControl");

            var dialogStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(6),
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                HeightRequest = 300,
                WidthRequest = 300
            };
            SetThemeColor(dialogStack, VisualElement.BackgroundColorProperty, "DefaultBackPageColor", "DarkBackPageColor");

            var headerLabel = new Label();
            headerLabel.SetBinding(Label.TextProperty, "CompilationsControlHeaderText");
            headerLabel.FontSize = 16;
            headerLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            SetThemeColor(headerLabel, Label.TextColorProperty, "DefaultTextPageColor", "DarkTextPageColor");
            dialogStack.Children.Add(headerLabel);

            var compilationsCollection = new CollectionView();
            compilationsCollection.ItemTemplate = NameTemplate;
            compilationsCollection.SetBinding(ItemsView.ItemsSourceProperty, "Compilations");
            // Multiple selection is bound two-way, so the view model can read and preselect the
            // chosen compilations.
            compilationsCollection.SetBinding(SelectableItemsView.SelectedItemsProperty, "SelectedCompilations", BindingMode.TwoWay);
            compilationsCollection.VerticalOptions = LayoutOptions.Fill;
            // The list is hidden when IsUserCompilationsExist is false, leaving only the header
            // and button.
            compilationsCollection.SetBinding(VisualElement.IsVisibleProperty, "IsUserCompilationsExist");
            compilationsCollection.SelectionMode = SelectionMode.Multiple;
            // Each selection change runs this command; the header and button texts are separate
            // bindings it can update.
            compilationsCollection.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "ChangeCompilationsControlTextCommand");
            dialogStack.Children.Add(compilationsCollection);

            var closeButton = new Button();
            closeButton.SetBinding(Button.TextProperty, "CompilationsControlButtonText");
            closeButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            closeButton.VerticalOptions = LayoutOptions.End;
            closeButton.SetBinding(Button.CommandProperty, "HideCompilationsControlCommand");
            dialogStack.Children.Add(closeButton);

            overlay.Content = dialogStack;
            return overlay;
        }

        /// <summary>
        /// Creates a full-page dimming layer whose visibility follows the given binding path. An
        /// alpha of 192 out of 255 makes it about three quarters opaque.
        /// </summary>
        private static ContentView CreateOverlay(string isVisiblePath)
        {
            var overlay = new ContentView
            {
                BackgroundColor = Color.FromRgba(128, 128, 128, 192),
                Padding = new Thickness(10, 0)
            };
            overlay.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            AbsoluteLayout.SetLayoutBounds(overlay, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(overlay, AbsoluteLayoutFlags.All);
            return overlay;
        }

        /// <summary>
        /// Sets a color that switches between the default and dark resources with the app theme. A
        /// missing key yields null, and unboxing it to Color throws.
        /// </summary>
        private static void SetThemeColor(BindableObject target, BindableProperty property, string defaultKey, string darkKey)
        {
            target.SetAppThemeColor(property, (Color)FindResource(defaultKey), (Color)FindResource(darkKey));
        }

        private static object FindResource(string key)
        {
            // Only the application dictionary is searched, not the page Resources set earlier. The
            // TryGetValue result is ignored, so a missing key returns null.
            Application.Current.Resources.TryGetValue(key, out var value);
            return value;
        }
    }
}
