/*
 * Builds the home page's interface in code: a tab view with four tabs, each a pull-to-refresh view
 * wrapping a non-selectable collection view. Item sources, refresh state and refresh commands are
 * bound by property path to the page's binding context. Resources must be filled before any tab is
 * built, because CreateTab reads header templates from them by key. The subscriptions tab's
 * selection is two-way bound to IsSubscriptionActive, so the binding context can switch to that
 * tab.
 */
using Architect.MobileApp.Services.Converters;
using Architect.MobileApp.ViewModels;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;

namespace Architect.MobileApp.Views
{
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Set to this page in InitializeComponent, which also registers the page under this name,
        /// so bindings that refer to HomePageView resolve against the page itself.
        /// </summary>
        private HomePage HomePageView;
        private RadTabView TabView;
        private CollectionView TodayBlocks;
        private CollectionView WeeklyBlocks;
        private CollectionView MonthlyBlocks;
        private CollectionView Subscriptions;

        private void InitializeComponent()
        {
            HomePageView = this;
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("HomePageView", this);

            Resources = new ResourceDictionary();
            Resources.Add("IntToBoolConverter", new IntToBoolConverter());
            Resources.Add("InverseBoolConverter", new InverseBoolConverter());
            Resources.Add("PeriodHeaderControlTemplate", new ControlTemplate(LoadPeriodHeaderTemplate));
            Resources.Add("SubscriptioHeaderControlTemplate", new ControlTemplate(LoadSubscriptionHeaderTemplate));

            Title = "ОФИЦИАЛЬНОЕ ОПУБЛИКОВАНИЕ ПРАВОВЫХ АКТОВ";

            var titleLabel = new Label
            {
                Style = (Style)GetResource("TitleLabel"),
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Shell.SetTitleView(this, titleLabel);

            TabView = new RadTabView();
            TabView.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(6));
            TabView.SetOnAppTheme(VisualElement.BackgroundColorProperty, GetResource("DefaultBackPageColor"), GetResource("DarkBackPageColor"));

            TodayBlocks = CreateBlocksView("DailyBlocks", CreateStatTemplate(PeriodType.Day));
            TabView.Items.Add(CreateTab("СЕГОДНЯ", "PeriodHeaderControlTemplate",
                CreateRefreshView("IsRefreshingDailyBlocks", "RefreshDailyBlocksCommand", TodayBlocks, new Thickness(0, 10, 0, 0))));

            WeeklyBlocks = CreateBlocksView("WeeklyBlocks", CreateWeekStatTemplate());
            TabView.Items.Add(CreateTab("НЕДЕЛЯ", "PeriodHeaderControlTemplate",
                CreateRefreshView("IsRefreshingWeeklyBlocks", "RefreshWeeklyBlocksCommand", WeeklyBlocks, new Thickness(0, 10, 0, 0))));

            MonthlyBlocks = CreateBlocksView("MonthlyBlocks", CreateMonthStatTemplate());
            TabView.Items.Add(CreateTab("МЕСЯЦ", "PeriodHeaderControlTemplate",
                CreateRefreshView("IsRefreshingMonthlyBlocks", "RefreshMonthlyBlocksCommand", MonthlyBlocks, new Thickness(0))));

            Subscriptions = CreateBlocksView("Subscriptions", new DataTemplate(new SubscriptionTemplate(this).LoadDataTemplate));
            var subscriptionsTab = CreateTab("ПОДПИСКИ", "SubscriptioHeaderControlTemplate",
                CreateRefreshView("IsRefreshingSubscribtions", "RefreshSubscriptionsCommand", Subscriptions, new Thickness(0)));
            subscriptionsTab.SetBinding(TabViewItem.IsSelectedProperty, "IsSubscriptionActive", BindingMode.TwoWay);
            TabView.Items.Add(subscriptionsTab);

            Content = TabView;
        }

        /// <summary>
        /// Checks the page's own Resources first, then the application's, and returns null when
        /// neither holds the key.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static CollectionView CreateBlocksView(string itemsSourcePath, DataTemplate itemTemplate)
        {
            var view = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = itemTemplate
            };
            // The path is resolved against the binding context the page inherits or is given.
            view.SetBinding(ItemsView.ItemsSourceProperty, itemsSourcePath);
            return view;
        }

        private static RefreshView CreateRefreshView(string isRefreshingPath, string commandPath, View content, Thickness padding)
        {
            var refreshView = new RefreshView
            {
                Padding = padding,
                Content = content
            };
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, isRefreshingPath);
            refreshView.SetBinding(RefreshView.CommandProperty, commandPath);
            return refreshView;
        }

        /// <summary>
        /// Reads the page's Resources through the indexer, so an unknown key throws instead of
        /// returning null.
        /// </summary>
        private TabViewItem CreateTab(string header, string headerTemplateKey, View content)
        {
            var headerItem = new TabViewHeaderItem
            {
                Text = header,
                ControlTemplate = (ControlTemplate)Resources[headerTemplateKey]
            };
            var item = new TabViewItem();
            item.SetValue(TabViewItem.HeaderProperty, headerItem);
            item.SetValue(TabViewItem.ContentProperty, content);
            return item;
        }
    }
}
