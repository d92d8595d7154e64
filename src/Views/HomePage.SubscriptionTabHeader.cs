/*
 * Builds a tab header view in code: a single-cell Grid with a thin selection line along its
 * bottom, and over it a centered row holding a caption and a red count badge. Colors follow the
 * light or dark app theme and come from resources found by FindPageResource. The line's visibility
 * and the caption's text and size come from the templated parent. The badge reads a count from the
 * binding context of the element found under the name "HomePageView".
 */
using Architect.MobileApp.Services;
using Architect.MobileApp.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    public partial class HomePage : ContentPage
    {
        private object LoadSubscriptionHeaderTemplate()
        {
            var root = new Grid();
            // SetOnAppTheme applies the first resource under the light theme and the second under
            // the dark theme.
            root.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                FindPageResource("DefaultBackPageColor"),
                FindPageResource("DarkBackPageColor"));

            // It has no row or column set, so it shares the Grid's only cell with the content row;
            // End alignment pins it to the bottom edge.
            var selectionLine = new BoxView
            {
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 2d
            };
            // TemplateBinding resolves only when this view is the content of a control template;
            // elsewhere the line keeps its default visibility.
            selectionLine.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsSelected"));
            selectionLine.SetOnAppTheme<object>(VisualElement.BackgroundColorProperty,
                FindPageResource("DefaultTextPageColor"),
                FindPageResource("DarkTextPageColor"));
            root.Children.Add(selectionLine);

            var content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0d, 0d, 0d, 0d),
                Padding = new Thickness(0d, 2d, 0d, 2d)
            };

            var caption = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(2d, 5d, 2d, 5d)
            };
            caption.SetOnAppTheme<object>(Label.TextColorProperty,
                FindPageResource("DefaultTextPageColor"),
                FindPageResource("DarkTextPageColor"));
            caption.SetBinding(Label.FontSizeProperty, new TemplateBinding("FontSize"));
            caption.SetBinding(Label.TextProperty, new TemplateBinding("Text"));
            content.Children.Add(caption);

            var badge = new Frame
            {
                BackgroundColor = Color.Red,
                Padding = new Thickness(5d, 1d, 5d, 1d),
                HeightRequest = 20d,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.End,
                CornerRadius = 10f,
                VerticalOptions = LayoutOptions.Center
            };

            // The badge is hidden only when the bound count equals the empty string, which the view
            // model sets when there is nothing new; any other value, null included, leaves it
            // visible.
            var hideWhenEmpty = new DataTrigger(typeof(Frame))
            {
                Binding = new Binding("BindingContext.FreshSubscriptionsCount", source: FindByName("HomePageView")),
                Value = ""
            };
            // A trigger setter applies only while the value matches, so the badge reverts to
            // visible as soon as the count changes away from the empty string.
            hideWhenEmpty.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            badge.Triggers.Add(hideWhenEmpty);

            var badgeText = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                BackgroundColor = Color.Transparent,
                TextColor = Color.White
            };
            // Binds to the same path and source as the trigger, so the text and its visibility
            // always follow one value.
            badgeText.SetBinding(Label.TextProperty, new Binding("BindingContext.FreshSubscriptionsCount", source: FindByName("HomePageView")));

            badge.Content = badgeText;
            content.Children.Add(badge);
            root.Children.Add(content);
            return root;
        }

        /// <summary>
        /// Resources on this page take precedence, so the page can override a theme color that is
        /// defined for the whole app.
        /// </summary>
        private object FindPageResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            // The application dictionary's indexer throws if the key exists in neither dictionary.
            return Application.Current.Resources[key];
        }
    }
}
