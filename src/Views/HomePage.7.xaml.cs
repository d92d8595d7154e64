using Xamarin.Forms;
using Architect.MobileApp.ViewModels;
using FFImageLoading.Svg.Forms;
using Architect.MobileApp.Models.DTO.ConsumptionPoint;
using Xamarin.Essentials;
using FFImageLoading.Forms;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.Views.Shared;
using Xamarin.CommunityToolkit.UI.Views.Options;

namespace Architect.MobileApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        public HomePage()
        {
        }

        /// <summary>
        /// Builds one item view holding both layouts; bindings on IsHasChildren toggle which one is
        /// visible, so exactly one shows per item.
        /// </summary>
        private DataTemplate CreateStatWithChildrenTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();

                var singleBlock = new BlockElementWithStat();
                // Binding to "." gives the block the item itself as its context.
                singleBlock.SetBinding(BindableObject.BindingContextProperty, ".");
                singleBlock.SetValue(BlockElementWithStat.PeriodTypeProperty, PeriodType.Year);
                singleBlock.Margin = new Thickness(0, 3, 0, 3);
                // Hidden when the item has children, since the child blocks replace it.
                singleBlock.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("IsHasChildren", converter: FindConverter("InverseBoolConverter")));
                layout.Children.Add(singleBlock);

                var childrenLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                childrenLayout.SetBinding(VisualElement.IsVisibleProperty, "IsHasChildren");

                var firstChildBlock = new BlockElementWithStat();
                // Indexed path takes the first child; with fewer than two Items the binding yields
                // no value rather than throwing.
                firstChildBlock.SetBinding(BindableObject.BindingContextProperty, "Items[0]");
                firstChildBlock.SetValue(BlockElementWithStat.PeriodTypeProperty, PeriodType.Year);
                firstChildBlock.Margin = new Thickness(0, 3, 0, 3);
                childrenLayout.Children.Add(firstChildBlock);

                var secondChildBlock = new BlockElementWithStat();
                secondChildBlock.SetBinding(BindableObject.BindingContextProperty, "Items[1]");
                secondChildBlock.SetValue(BlockElementWithStat.PeriodTypeProperty, PeriodType.Year);
                secondChildBlock.Margin = new Thickness(0, 3, 0, 3);
                childrenLayout.Children.Add(secondChildBlock);

                layout.Children.Add(childrenLayout);
                return layout;
            });
        }

        /// <summary>
        /// Page resources are checked first, then application resources; an absent application key
        /// throws KeyNotFoundException.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (IValueConverter)value;
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
