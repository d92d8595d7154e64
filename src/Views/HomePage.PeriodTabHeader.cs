/*
 * Builds the header view for one period tab: a grid with a theme-dependent background, a 2-unit
 * bar along its bottom that shows only while the tab is selected, and a centered label. Colors
 * come from resource keys, looked up on the page first and then on the application.
 */
using Xamarin.Forms;

namespace Architect.MobileApp.Views
{
    public partial class HomePage : ContentPage
    {
        private Color GetPageColor(string key)
        {
            // Page resources override application ones. If the key is in neither, the indexer
            // below throws, and a value that isn't a Color fails the cast.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (Color)value;
            return (Color)Application.Current.Resources[key];
        }

        object LoadPeriodHeaderTemplate()
        {
            var grid = new Grid();
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                GetPageColor("DefaultBackPageColor"),
                GetPageColor("DarkBackPageColor"));

            var selectionBar = new BoxView
            {
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 2
            };
            // TemplateBinding resolves against the control this template is applied to, so that
            // control must expose IsSelected, Text and FontSize.
            selectionBar.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("IsSelected"));
            selectionBar.SetAppThemeColor(VisualElement.BackgroundColorProperty,
                GetPageColor("DefaultTextPageColor"),
                GetPageColor("DarkTextPageColor"));
            // Added before the stack layout, so the label draws over the bar in the same grid
            // cell.
            grid.Children.Add(selectionBar);

            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 2, 0, 2)
            };

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, new TemplateBinding("Text"));
            label.SetBinding(Label.FontSizeProperty, new TemplateBinding("FontSize"));
            label.SetAppThemeColor(Label.TextColorProperty,
                GetPageColor("DefaultTextPageColor"),
                GetPageColor("DarkTextPageColor"));

            stackLayout.Children.Add(label);
            grid.Children.Add(stackLayout);
            return grid;
        }
    }
}
