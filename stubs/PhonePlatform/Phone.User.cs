// Stands in for the phone platform (Forms.Init and a platform head): what the user does on the
// screen (taps, clicks, list selections, navigation, the back button), what the screen holds
// (the visual tree, with the rows of lists made from their item templates as the renderers make
// them) and what the platform's push receiver does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Architect.MobileApp;
using Architect.MobileApp.Services;
using Xamarin.Forms;

namespace PhonePlatform
{
    public sealed partial class Phone
    {
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _rows =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>
        /// Taps the view as a finger would: the nearest view, from this one up, that takes taps
        /// gets it — a button is clicked, a view's TapGestureRecognizers are tapped, a row of a
        /// selectable CollectionView or of a ListView selects its item.
        /// </summary>
        public Task Tap(View view)
        {
            return Run(() =>
            {
                for (Element element = view; element != null; element = element.Parent)
                {
                    if (element is Button button)
                    {
                        button.SendClicked();
                        return;
                    }
                    if (element is View target && target.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    {
                        foreach (TapGestureRecognizer tap in target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        {
                            tap.SendTapped(target);
                        }
                        return;
                    }
                    if (element.Parent is SelectableItemsView list && list.SelectionMode != SelectionMode.None)
                    {
                        list.SelectedItem = element.BindingContext;
                        return;
                    }
                    if (element is Cell cell && cell.Parent is ListView listView)
                    {
                        TapRow(listView, cell.BindingContext);
                        return;
                    }
                }
                throw new InvalidOperationException("Нечего нажать: " + view);
            });
        }

        /// <summary>
        /// Clicks the button.
        /// </summary>
        public Task Click(Button button)
        {
            return Run(() => button.SendClicked());
        }

        /// <summary>
        /// Presses a toolbar (or menu) item.
        /// </summary>
        public Task Press(MenuItem item)
        {
            return Run(() => ((IMenuItemController)item).Activate());
        }

        /// <summary>
        /// Selects the item in the CollectionView, as a tap on its row does; in a multiple-choice
        /// list the tap adds the item to the chosen ones, or takes it out again.
        /// </summary>
        public Task Select(CollectionView list, object item)
        {
            return Run(() =>
            {
                if (list.SelectionMode != SelectionMode.Multiple)
                {
                    list.SelectedItem = item;
                }
                else if (!list.SelectedItems.Remove(item))
                {
                    list.SelectedItems.Add(item);
                }
            });
        }

        /// <summary>
        /// Taps the item's row in the ListView: it becomes the selected item and ItemTapped is
        /// raised.
        /// </summary>
        public Task Select(ListView list, object item)
        {
            return Run(() => TapRow(list, item));
        }

        /// <summary>
        /// Navigates the Shell to the route, as Shell.Current.GoToAsync does ("//search" switches
        /// to a tab).
        /// </summary>
        public Task GoTo(string route)
        {
            return Run(() => Shell.Current.GoToAsync(route));
        }

        /// <summary>
        /// Presses the system back button.
        /// </summary>
        public Task<bool> Back()
        {
            return Run(() => _mainPage.SendBackButtonPressed());
        }

        /// <summary>
        /// The rows of the list as on the screen: for each item a view made from the item template
        /// with the item as its binding context (kept while the item stays in the list); a grouped
        /// list has each group's header (and footer) around the group's items. Call on the main
        /// thread.
        /// </summary>
        public IReadOnlyList<View> Rows(ItemsView list)
        {
            Dictionary<object, View> made = _rows.GetOrCreateValue(list);
            var rows = new List<View>();
            IEnumerable<object> items = (list.ItemsSource ?? Array.Empty<object>()).Cast<object>();
            if (list is GroupableItemsView groupable && groupable.IsGrouped)
            {
                foreach (object group in items)
                {
                    AddRow(list, made, rows, (group, "header"), group, groupable.GroupHeaderTemplate);
                    foreach (object item in (IEnumerable)group)
                    {
                        AddRow(list, made, rows, item, item, list.ItemTemplate);
                    }
                    AddRow(list, made, rows, (group, "footer"), group, groupable.GroupFooterTemplate);
                }
            }
            else
            {
                foreach (object item in items)
                {
                    AddRow(list, made, rows, item, item, list.ItemTemplate);
                }
            }
            foreach (object gone in made.Keys.Where(key => !rows.Contains(made[key])).ToList())
            {
                list.RemoveLogicalChild(made[gone]);
                made.Remove(gone);
            }
            return rows;
        }

        /// <summary>
        /// The visible elements under the root, in tree order, the rows of lists included. Call on
        /// the main thread.
        /// </summary>
        public IEnumerable<Element> Descendants(Element root)
        {
            IEnumerable<Element> children;
            if (root is ItemsView items)
            {
                children = Rows(items);
            }
            else if (root is ListView list)
            {
                children = ((ITemplatedItemsView<Cell>)list).TemplatedItems.Cast<Cell>()
                    .Select(cell => cell is ViewCell viewCell ? viewCell.View : (Element)cell);
            }
            else if (root is Page page && Shell.GetTitleView(page) is View titleView && !((IElementController)page).LogicalChildren.Contains(titleView))
            {
                // The Shell's navigation bar shows the page's title view above the page.
                children = new[] { titleView }.Concat(((IElementController)root).LogicalChildren);
            }
            else
            {
                children = ((IElementController)root).LogicalChildren;
            }
            foreach (Element child in children.ToList())
            {
                if (child is VisualElement visual && !visual.IsVisible)
                {
                    continue;
                }
                yield return child;
                foreach (Element descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The first visible element of type T under the root that matches, or null. Call on the
        /// main thread.
        /// </summary>
        public T Find<T>(Element root, Func<T, bool> match = null) where T : Element
        {
            return Descendants(root).OfType<T>().FirstOrDefault(element => match == null || match(element));
        }

        /// <summary>
        /// The first visible element under the root showing exactly this text, or null. Call on
        /// the main thread.
        /// </summary>
        public Element FindByText(Element root, string text)
        {
            return Descendants(root).FirstOrDefault(element => TextOf(element) == text);
        }

        /// <summary>
        /// The first visible view under the root bound to this object (a list's row for its item),
        /// or null. Call on the main thread.
        /// </summary>
        public View FindByContext(Element root, object bindingContext)
        {
            return Descendants(root).OfType<View>().FirstOrDefault(view => Equals(view.BindingContext, bindingContext));
        }

        /// <summary>
        /// The element named by x:Name in the page's (or view's) XAML, or null.
        /// </summary>
        public T FindByName<T>(Element root, string name) where T : Element
        {
            return root.FindByName<T>(name);
        }

        /// <summary>
        /// The texts the screen shows under the root: of visible labels, buttons and input views (entries, editors, search bars), in
        /// tree order, empty ones left out. Call on the main thread.
        /// </summary>
        public IReadOnlyList<string> Texts(Element root)
        {
            return Descendants(root).Select(TextOf).Where(text => !string.IsNullOrEmpty(text)).ToList();
        }

        /// <summary>
        /// What the platform's push receiver does with a message about new documents of a
        /// subscribed section: hands them to SubscriptionService.AddFreshDocumentsAsync.
        /// </summary>
        public Task Push(string blockCode, string categoryCode, DateTime date, ICollection<string> eoNumbers)
        {
            return Run(() => SubscriptionService.AddFreshDocumentsAsync(blockCode, categoryCode, date, eoNumbers));
        }

        /// <summary>
        /// The user opens the app from a subscription notification: App.OpenSubscriptionTab is set
        /// and a running app is resumed (before <see cref="StartApp"/>, the start reads the flag).
        /// </summary>
        public Task OpenFromNotification()
        {
            return Run(() =>
            {
                App.OpenSubscriptionTab = true;
                App?.SendResume();
            });
        }

        /// <summary>
        /// The push channel fails to open: ErrorService.ShowNotificationChannelError, as the
        /// platform's push client calls it.
        /// </summary>
        public Task FailPushChannel()
        {
            return Run(() => ErrorService.ShowNotificationChannelError());
        }

        private static void TapRow(ListView list, object item)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            int index = cells.GetGlobalIndexOfItem(item);
            list.NotifyRowTapped(index, cells[index]);
        }

        private static void AddRow(ItemsView list, Dictionary<object, View> made, List<View> rows, object key, object item, DataTemplate template)
        {
            if (template == null && !Equals(key, item))
            {
                // A group without a header (or footer) template has none.
                return;
            }
            if (!made.TryGetValue(key, out View row))
            {
                template = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                row = template == null ? new Label { Text = item.ToString() } : (View)template.CreateContent();
                row.BindingContext = item;
                list.AddLogicalChild(row);
                made[key] = row;
            }
            rows.Add(row);
        }

        private static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText?.ToString() ?? label.Text;
                case Button button:
                    return button.Text;
                case InputView input:
                    return input.Text;
                default:
                    return null;
            }
        }
    }
}
