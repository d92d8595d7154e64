using SQLite;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Класс сущности бд
    /// </summary>
	public class DbEntity
	{
        /// <summary>
        /// Id
        /// </summary>
        [PrimaryKey, AutoIncrement,Column("Id")]
        public int Id { get; set; }
    }
}
