/*
 * Caches the bound DatePeriodModel so tapping a "from" or "to" placeholder marks that date as
 * chosen, sets it to today and focuses its picker.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Architect.MobileApp.ViewModels;

namespace Architect.MobileApp.Views.Shared
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatePeriodElement : ContentView
    {
        //не используется модель элемента, чтобы не сбрасывать фокус при ините виджетов
        DatePeriodModel datePreiodModel;

        public DatePeriodElement()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Becomes null when the new context is not a DatePeriodModel.
            datePreiodModel = (BindingContext as DatePeriodModel);
        }

        private void FromDateTap(object sender, EventArgs e)
        {
            datePreiodModel.IsFromDateSelected = true;
            // Date drops the time of day, so a tap at 14:30 stores today's midnight.
            datePreiodModel.DateFrom = DateTime.Now.Date;
            // Focusing opens the picker so the user can change the date.
            DateFrom.Focus();
        }

        private void ToDateTap(object sender, EventArgs e)
        {
            datePreiodModel.IsToDateSelected = true;
            datePreiodModel.DateTo = DateTime.Now.Date;
            DateTo.Focus();
        }
    }
}
