// Stand-in for the Telerik.XamarinForms.Primitives package (Telerik UI for Xamarin), which NuGet
// does not serve here: TabViewHeaderItem, the header of a tab, drawn by its ControlTemplate.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// The header of a <see cref="TabViewItem"/>. Its look comes from the ControlTemplate the app
    /// sets, which reaches Text, FontSize and IsSelected through template bindings.
    /// </summary>
    public class TabViewHeaderItem : TemplatedView
    {
        /// <summary>
        /// The backing BindableProperty for the Text property.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewHeaderItem));

        /// <summary>
        /// The backing BindableProperty for the FontSize property.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewHeaderItem), 14d);

        /// <summary>
        /// The backing BindableProperty for the IsSelected property.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewHeaderItem), false);

        /// <summary>
        /// The caption of the tab.
        /// </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// The caption's font size; 14 unless set.
        /// </summary>
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        /// <summary>
        /// Whether the tab of this header is selected; kept in step by its <see cref="TabViewItem"/>.
        /// </summary>
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
