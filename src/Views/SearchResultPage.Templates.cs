/*
 * Builds two data templates for the page: one shows each item through a DocumentElement bound to
 * the whole item, the other shows its Name in a single-line label coloured from resource lookups.
 */
using Architect.MobileApp.Models;
using Architect.MobileApp.Services;
using Architect.MobileApp.Views;
using Architect.MobileApp.Views.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
    public partial class SearchResultPage : ContentPage
    {
        /// <summary>
        /// Each read returns a new DataTemplate, and its factory runs once per created item.
        /// </summary>
        private DataTemplate DocumentTemplate => new DataTemplate(() =>
        {
            var element = new DocumentElement
            {
                Margin = new Thickness(0, 0, 0, 8)
            };
            // Path "." binds the element's BindingContext to the item itself.
            element.SetBinding(BindingContextProperty, ".");
            return element;
        });

        private DataTemplate NameTemplate => new DataTemplate(() =>
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2),
                LineBreakMode = LineBreakMode.NoWrap,
                FontSize = 16
            };
            label.SetBinding(Label.TextProperty, "Name");
            // The colours are looked up each time a label is built: the first applies in the light
            // theme, the second in the dark.
            label.SetAppThemeColor(Label.TextColorProperty,
                GetResourceColor("DefaultTextPageColor"),
                GetResourceColor("DarkTextPageColor"));
            return label;
        });

        /// <summary>
        /// Page resources win over application resources, and a missing key or a non-Color value
        /// falls back to Color.Default.
        /// </summary>
        private Color GetResourceColor(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value) && value is Color color)
                return color;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color appColor)
                return appColor;
            return Color.Default;
        }
    }
}
