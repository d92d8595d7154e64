/*
 * Holds the state of a from/to date range picker for binding. Each end has a date, its display
 * text, a text colour, a selected flag and min/max bounds. Setting a date formats its text only
 * when that end's flag is set, and otherwise shows the placeholder. A chosen from-date becomes the
 * to-date minimum, and a chosen to-date becomes the from-date maximum. SetFromDate and SetToDate
 * raise the flag before assigning the date. Reset clears both flags first and then restores the
 * dates and bounds.
 */
using Architect.MobileApp.Models;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace Architect.MobileApp.ViewModels
{
    public class DatePeriodModel : NotifyModel
    {
        private bool isFromDateSelected = false;
        private bool isToDateSelected = false;

        #region Properties

        public string Title { get; set; }

        private DateTime dateFrom = DateTime.Now.Date;
        public DateTime DateFrom
        {
            get { return dateFrom; }
            set
            {
                // The text is recomputed before SetProperty whether or not the date changed. So
                // selecting a date equal to the current value, such as today's default, still
                // replaces the placeholder with the formatted date.
                DateFromText = IsFromDateSelected ? value.ToString("dd.MM.yyyy") : "дд.мм.гггг";
                // Only a chosen from-date narrows the to-picker; an unselected default date leaves
                // MinDateTo alone.
                if (IsFromDateSelected)
                    MinDateTo = value;

                SetProperty(ref dateFrom, value);
            }
        }

        private string dateFromText = string.Empty;
        public string DateFromText
        {
            get { return dateFromText; }
            set
            {
                // The colour is grey exactly when the text is the placeholder, and black for a
                // formatted date. The initial empty text keeps the field's default grey until a
                // date is first assigned.
                DateFromTextColor = value == "дд.мм.гггг" ? Color.Gray : Color.Black;
                SetProperty(ref dateFromText, value);
            }
        }

        private Color dateFromTextColor = Color.Gray;
        public Color DateFromTextColor
        {
            get { return dateFromTextColor; }
            set
            {
                SetProperty(ref dateFromTextColor, value);
            }
        }

        public bool IsFromDateSelected
        {
            get { return isFromDateSelected; }
            set
            {
                SetProperty(ref isFromDateSelected, value);
            }
        }

        private DateTime dateTo = DateTime.Now.Date;
        public DateTime DateTo
        {
            get { return dateTo; }
            set
            {
                // Mirrors DateFrom: formatting depends on IsToDateSelected and is redone even when
                // the date is unchanged.
                DateToText = IsToDateSelected ? value.ToString("dd.MM.yyyy") : "дд.мм.гггг";
                // A chosen to-date caps the from-picker, so the from-date cannot be set after it.
                if (IsToDateSelected)
                    MaxDateFrom = value;

                SetProperty(ref dateTo, value);
            }
        }

        private string dateToText = string.Empty;
        public string DateToText
        {
            get { return dateToText; }
            set
            {
                DateToTextColor = value == "дд.мм.гггг" ? Color.Gray : Color.Black;
                SetProperty(ref dateToText, value);
            }
        }

        private Color dateToTextColor = Color.Gray;
        public Color DateToTextColor
        {
            get { return dateToTextColor; }
            set
            {
                SetProperty(ref dateToTextColor, value);
            }
        }

        public bool IsToDateSelected
        {
            get { return isToDateSelected; }
            set
            {
                SetProperty(ref isToDateSelected, value);
            }
        }

        private DateTime minDateFrom = new DateTime(1970, 1, 1);
        public DateTime MinDateFrom
        {
            get { return minDateFrom; }
            set
            {
                SetProperty(ref minDateFrom, value);
            }
        }

        /// <summary>
        /// Captured when the instance is created, so the upper bounds stay at that day until Reset
        /// runs.
        /// </summary>
        private DateTime maxDateFrom = DateTime.Now.Date;
        public DateTime MaxDateFrom
        {
            get { return maxDateFrom; }
            set
            {
                SetProperty(ref maxDateFrom, value);
            }
        }

        private DateTime minDateTo = new DateTime(1970, 1, 1);
        public DateTime MinDateTo
        {
            get { return minDateTo; }
            set
            {
                SetProperty(ref minDateTo, value);
            }
        }

        private DateTime maxDateTo = DateTime.Now.Date;
        public DateTime MaxDateTo
        {
            get { return maxDateTo; }
            set
            {
                SetProperty(ref maxDateTo, value);
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Сброс параметров выбора дат
        /// </summary>
        public void Reset()
        {
            // The flags are cleared before the dates so the setters write the placeholder text and
            // leave the opposite bounds alone. Those bounds are then restored explicitly.
            IsFromDateSelected = false;
            DateFrom = DateTime.Now.Date;
            MinDateFrom = new DateTime(1970, 1, 1);
            MaxDateFrom = DateTime.Now.Date;

            IsToDateSelected = false;
            DateTo = DateTime.Now.Date;
            MinDateTo = new DateTime(1970, 1, 1);
            MaxDateTo = DateTime.Now.Date;
        }

        /// <summary>
        /// Устанавливает дату начала
        /// </summary>
        /// <param name="from">Дата начала</param>
        public void SetFromDate(DateTime from)
        {
            // The flag must be set first because the DateFrom setter reads it. In the reverse
            // order, the placeholder would be shown and MinDateTo left unchanged.
            IsFromDateSelected = true;
            DateFrom = from;
        }

        /// <summary>
        /// Устанавливает дату конца
        /// </summary>
        /// <param name="to">Дата конца</param>
        public void SetToDate(DateTime to)
        {
            // Same ordering as SetFromDate, so the text is formatted and MaxDateFrom is updated.
            IsToDateSelected = true;
            DateTo = to;
        }

        #endregion Methods
    }
}
