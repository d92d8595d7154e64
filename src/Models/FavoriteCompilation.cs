using SQLite;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Модель связи избранного и подборки
    /// </summary>
    [Table("FavoriteCompilations")]
    public class FavoriteCompilation : DbEntity
    {
        /// <summary>
        /// Id подборки
        /// </summary>
        public int CompilationId { get; set; }

        /// <summary>
        /// Id избранного
        /// </summary>
        public int FavoriteId { get; set; }
    }
}
