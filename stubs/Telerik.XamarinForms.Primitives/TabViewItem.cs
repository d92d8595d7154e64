// Stand-in for the Telerik.XamarinForms.Primitives package (Telerik UI for Xamarin), which NuGet
// does not serve here: TabViewItem, one tab of a RadTabView.
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// One tab of a <see cref="RadTabView"/>: its header, its content and whether it is the
    /// selected tab. A tap on the header selects the tab.
    /// </summary>
    public class TabViewItem : Element
    {
        /// <summary>
        /// The backing BindableProperty for the IsSelected property; binds two-way by default.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false, BindingMode.TwoWay,
                propertyChanged: OnIsSelectedChanged);

        /// <summary>
        /// The backing BindableProperty for the Header property.
        /// </summary>
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(TabViewHeaderItem), typeof(TabViewItem), null,
                propertyChanged: OnHeaderChanged);

        /// <summary>
        /// The backing BindableProperty for the Content property.
        /// </summary>
        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(TabViewItem), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TabViewItem)bindable).TabView?.OnItemViewsChanged());

        private readonly TapGestureRecognizer _headerTap;

        public TabViewItem()
        {
            _headerTap = new TapGestureRecognizer();
            _headerTap.Tapped += (sender, e) => IsSelected = true;
        }

        /// <summary>
        /// Whether this is the selected tab of its tab view.
        /// </summary>
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// The header shown in the tab view's strip.
        /// </summary>
        public TabViewHeaderItem Header
        {
            get => (TabViewHeaderItem)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>
        /// The view shown below the strip while this tab is selected.
        /// </summary>
        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        private RadTabView TabView => Parent as RadTabView;

        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            if (item.Header != null)
                item.Header.IsSelected = (bool)newValue;
            item.TabView?.OnItemSelectionChanged(item);
        }

        private static void OnHeaderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (TabViewItem)bindable;
            if (oldValue is TabViewHeaderItem oldHeader)
                oldHeader.GestureRecognizers.Remove(item._headerTap);
            if (newValue is TabViewHeaderItem newHeader)
            {
                newHeader.IsSelected = item.IsSelected;
                newHeader.GestureRecognizers.Add(item._headerTap);
            }
            item.TabView?.OnItemViewsChanged();
        }
    }
}
