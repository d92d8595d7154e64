/*
 * Builds the list item template for SearchPage: each item becomes a label bound to the item's Name
 * and colored for the light or dark app theme, with colors looked up in page resources first, then
 * application resources.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    public partial class SearchPage : ContentPage
    {
        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    Margin = new Thickness(2),
                    FontSize = 16
                };
                label.SetBinding(Label.TextProperty, "Name");
                // Colors are looked up each time the template creates a label.
                label.SetOnAppTheme(Label.TextColorProperty, FindColor("DefaultTextPageColor"), FindColor("DarkTextPageColor"));
                return label;
            });
        }

        private Color FindColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color pageColor)
                return pageColor;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
                return appColor;

            // Reached when the key is absent or its value isn't a Color.
            return Color.Default;
        }
    }
}
