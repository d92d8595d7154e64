using SQLite;
using System;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Избранный документ
    /// </summary>
    [Table("Favorites")]
	public class Favorite : DbEntity
	{
        /// <summary>
        /// Уникальный номер, ЕО номер (уникальное)
        /// </summary>
        [Unique]
        public string DocumentNumber { get; set; }

        /// <summary>
        /// Наименование
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Дата документа
        /// </summary>
        public DateTime DocumentDate { get; set; }
    }
}
