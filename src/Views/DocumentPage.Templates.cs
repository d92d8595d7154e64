/*
 * Builds the item templates for DocumentPage: a fixed-ratio image tile that sends taps to the
 * page's view model, and a wrapping name label coloured for light or dark theme. FindResource
 * resolves theme colours from page resources, falling back to the application's.
 */
using Architect.MobileApp.Controls;
using Xamarin.Forms;

namespace Architect.MobileApp.Views
{
	public partial class DocumentPage : ContentPage
	{
        // Tile of a document image; a tap passes the image to the page's view model.
        private DataTemplate ImageItemTemplate => new DataTemplate(() =>
        {
            var image = new Image { Aspect = Aspect.Fill };
            image.SetBinding(Image.SourceProperty, ".");

            var tap = new TapGestureRecognizer();
            // The item's binding context is the image itself, so the command is reached through
            // DocumentViewPage's BindingContext instead.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ImageTapCommand", source: DocumentViewPage));
            // "." makes the tapped item the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            image.GestureRecognizers.Add(tap);

            var tile = new AspectRatioContentView();
            tile.SetValue(AspectRatioContentView.AspectRatioProperty, 1.48);
            tile.Content = image;
            return tile;
        });

        // Row showing an item's name, coloured after the current theme.
        private DataTemplate NameItemTemplate => new DataTemplate(() =>
        {
            var label = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(2)
            };
            label.SetBinding(Label.TextProperty, "Name");
            // Colours are looked up each time the template creates a label; the first value
            // applies to the light theme, the second to dark.
            label.SetOnAppTheme(Label.TextColorProperty, FindResource("DefaultTextPageColor"), FindResource("DarkTextPageColor"));
            return label;
        });

        private object FindResource(string key)
        {
            // Page-level entries override application-level ones with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
	}
}
