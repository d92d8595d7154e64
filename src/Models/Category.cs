namespace Architect.MobileApp.Models
{
    /// <summary>
    /// МодельЗависимости категорий
    /// </summary>
    public class Category
    {
        /// <summary>
        /// Имя категории
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Код категории
        /// </summary>
        public string Code { get; set; }
    }
}
