/*
 * Builds Xamarin.Forms data templates for week and month statistics, where each item shows either
 * one summary block or two child blocks. Which one shows depends on the item's IsHasChildren flag.
 * Each block gets the period type as an int.
 */
using Architect.MobileApp.Services.Converters;
using Architect.MobileApp.ViewModels;
using Architect.MobileApp.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Architect.MobileApp.Views
{
	public partial class HomePage : ContentPage
	{
		private DataTemplate CreateWeekStatTemplate()
		{
			return CreateStatTemplate(PeriodType.Week);
		}

		private DataTemplate CreateMonthStatTemplate()
		{
			return CreateStatTemplate(PeriodType.Month);
		}

		private DataTemplate CreateStatTemplate(PeriodType periodType)
		{
			// The factory runs once per item, so each item gets its own new controls.
			return new DataTemplate(() =>
			{
				var layout = new StackLayout();

				var summary = new BlockElementWithStat();
				// Binding to "." passes the item itself as the block's context.
				summary.SetBinding(BindingContextProperty, ".");
				summary.SetValue(BlockElementWithStat.PeriodTypeProperty, (int)periodType);
				summary.Margin = new Thickness(0, 3, 0, 3);
				// The inverted flag means the summary and the children stack are never visible at
				// once.
				summary.SetBinding(IsVisibleProperty, new Binding("IsHasChildren", converter: FindInverseBoolConverter()));
				layout.Children.Add(summary);

				var children = new StackLayout { Orientation = StackOrientation.Vertical };
				children.SetBinding(IsVisibleProperty, "IsHasChildren");
				// Only the first two entries of Items are shown.
				children.Children.Add(CreateChildStat("Items[0]", periodType));
				children.Children.Add(CreateChildStat("Items[1]", periodType));
				layout.Children.Add(children);

				return layout;
			});
		}

		private static BlockElementWithStat CreateChildStat(string path, PeriodType periodType)
		{
			var stat = new BlockElementWithStat();
			stat.SetBinding(BindingContextProperty, path);
			stat.SetValue(BlockElementWithStat.PeriodTypeProperty, (int)periodType);
			stat.Margin = new Thickness(0, 3, 0, 3);
			return stat;
		}

		private IValueConverter FindInverseBoolConverter()
		{
			// Page resources are checked first and the application's resources are used only as a
			// fallback.
			if (Resources != null && Resources.TryGetValue("InverseBoolConverter", out var converter))
			{
				return (IValueConverter)converter;
			}
			return (IValueConverter)Application.Current.Resources["InverseBoolConverter"];
		}
	}
}
