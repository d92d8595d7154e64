using System;
using Xamarin.Forms.Internals;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Документ / Нормативный акт
    /// </summary>
    public class Document : NotifyModel
    {
        /// <summary>
        /// IsFavorite goes through SetPropertyNoCheck, so setting the same value again still raises
        /// PropertyChanged and bound views refresh.
        /// </summary>
        private bool isFavorite;

        /// <summary>
        /// Id документа
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// ЕО документа
        /// </summary>
        public string EoNumber { get; set; }

        /// <summary>
        /// Название документа
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Название документа для отображения в окне текста с разбитием по строкам
        /// </summary>
        public string TextTitle => Title.Replace("<br/>", Environment.NewLine).Replace("<br />", Environment.NewLine);
        
        /// <summary>
        /// Полное название документа
        /// </summary>
        public string ComplexName { get; set; }

        /// <summary>
        /// Дата публикации документа
        /// </summary>
        public DateTime? PublishDateShort { get; set; }

        /// <summary>
        /// Признак "новый"
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Количество страниц
        /// </summary>
        public int PagesCount { get; set; }

        /// <summary>
        /// Документ в избранном
        /// </summary>
        public bool IsFavorite
        {
            get => isFavorite;
            // Raises PropertyChanged even when the value is unchanged, for example true set to
            // true.
            set => SetPropertyNoCheck(ref isFavorite, value);
        }
    }

}
