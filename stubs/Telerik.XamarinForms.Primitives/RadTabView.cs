// Stand-in for the Telerik.XamarinForms.Primitives package (Telerik UI for Xamarin), which NuGet
// does not serve here: RadTabView, a strip of tab headers above the selected tab's content.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Telerik.XamarinForms.Primitives
{
    /// <summary>
    /// Shows the headers of its items in a row, one equal column each, and below them the content
    /// of the one selected item. Exactly one item is selected: the first one when none is.
    /// </summary>
    public class RadTabView : ContentView
    {
        private readonly Grid _headerStrip;
        private readonly Grid _contentArea;

        public RadTabView()
        {
            var items = new ObservableCollection<TabViewItem>();
            items.CollectionChanged += OnItemsChanged;
            Items = items;

            _headerStrip = new Grid { ColumnSpacing = 0 };
            _contentArea = new Grid();

            var root = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            root.Children.Add(_headerStrip, 0, 0);
            root.Children.Add(_contentArea, 0, 1);
            Content = root;
        }

        /// <summary>
        /// The tabs, in the order their headers are shown.
        /// </summary>
        public IList<TabViewItem> Items { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The items are not views in the tree, so they are given the binding context here; it
            // lets their own bindings, such as IsSelected, resolve against the same source.
            foreach (var item in Items)
            {
                SetInheritedBindingContext(item, BindingContext);
            }
        }

        /// <summary>
        /// Called by an item whose IsSelected changed: selecting one deselects the others, and
        /// deselecting the only selected one selects the first item.
        /// </summary>
        internal void OnItemSelectionChanged(TabViewItem item)
        {
            if (item.IsSelected)
            {
                foreach (var other in Items)
                {
                    if (other != item)
                        other.IsSelected = false;
                }
            }
            else
            {
                SelectFirstIfNone();
            }

            ShowSelectedContent();
        }

        /// <summary>
        /// Called by an item whose header or content was replaced.
        /// </summary>
        internal void OnItemViewsChanged()
        {
            Rebuild();
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (TabViewItem item in e.OldItems)
                {
                    item.Parent = null;
                }
            }

            if (e.NewItems != null)
            {
                foreach (TabViewItem item in e.NewItems)
                {
                    item.Parent = this;
                    if (item.IsSelected)
                        OnItemSelectionChanged(item);
                }
            }

            SelectFirstIfNone();
            Rebuild();
        }

        private void SelectFirstIfNone()
        {
            if (Items.Count > 0 && !Items.Any(item => item.IsSelected))
                Items[0].IsSelected = true;
        }

        private void Rebuild()
        {
            _headerStrip.Children.Clear();
            _headerStrip.ColumnDefinitions.Clear();
            _contentArea.Children.Clear();

            for (int i = 0; i < Items.Count; i++)
            {
                var item = Items[i];
                _headerStrip.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                if (item.Header != null)
                    _headerStrip.Children.Add(item.Header, i, 0);
                if (item.Content != null)
                    _contentArea.Children.Add(item.Content);
            }

            ShowSelectedContent();
        }

        private void ShowSelectedContent()
        {
            // All contents stay in the tree, so they keep their bindings; only the selected one
            // is visible.
            foreach (var item in Items)
            {
                if (item.Content != null)
                    item.Content.IsVisible = item.IsSelected;
            }
        }
    }
}
