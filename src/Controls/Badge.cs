/*
 * Declares three attached bindable properties: Text, TextColor and BackgroundColor. Any
 * BindableObject can carry them as badge settings through the static Get and Set pairs. The values
 * are stored on the target object, and Badge itself holds no instance state.
 */
using Xamarin.Forms;

namespace Architect.MobileApp.Controls
{
    public class Badge
    {
        /// <summary>
        /// An object that never had a value set gets the defaults: an empty string for Text, white
        /// for TextColor and Color.Default for BackgroundColor.
        /// </summary>
        public static readonly BindableProperty TextProperty
            = BindableProperty.CreateAttached("Text", typeof(string), typeof(Badge), string.Empty);
        public static string GetText(BindableObject target) => (string)target.GetValue(TextProperty);
        public static void SetText(BindableObject view, string value) => view.SetValue(TextProperty, value);

        public static readonly BindableProperty TextColorProperty
            = BindableProperty.CreateAttached("TextColor", typeof(Color), typeof(Badge), Color.White);
        public static Color GetTextColor(BindableObject target) => (Color)target.GetValue(TextColorProperty);
        public static void SetTextColor(BindableObject view, Color value) => view.SetValue(TextColorProperty, value);

        public static readonly BindableProperty BackgroundColorProperty
            = BindableProperty.CreateAttached("BackgroundColor", typeof(Color), typeof(Badge), Color.Default);
        public static Color GetBackgroundColor(BindableObject target) => (Color)target.GetValue(BackgroundColorProperty);
        public static void SetBackgroundColor(BindableObject view, Color value) => view.SetValue(BackgroundColorProperty, value);
    }
}
