using SQLite;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Подборка для избранного
    /// </summary>
    [Table("Compilations")]
	public class Compilation : DbEntity
	{
        /// <summary>
        /// Название (уникальное)
        /// </summary>
        [Unique]
		public string Name { get; set; }

        /// <summary>
        /// Является ли основной
        /// </summary>
        public bool IsMain { get; set; }

        /// <summary>
        /// Кол-во элементов в подборке (не хранится в БД)
        /// </summary>
        [Ignore]
        public int FavoritesCount { get; set; }
    }
}
