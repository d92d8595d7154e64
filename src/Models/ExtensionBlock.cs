using System.Collections.Generic;
using System.Linq;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Расширенная модель бизнес-блока
	/// </summary>
    public class ExtensionBlock
    {
        /// <summary>
        /// Бизнес-блок
        /// </summary>
        public Block Block { get; set; }

        /// <summary>
        /// Количество документов
        /// </summary>
        public int DocumentsCount { get; set; }

        /// <summary>
        /// Расширенные дочерние блоки
        /// </summary>
        public IList<ExtensionBlock> Items { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        public ExtensionBlock()
        {
            // Items starts non-null, but the public setter can still assign null, which is why
            // IsHasChildren checks for null.
            Items = new List<ExtensionBlock>();
        }

        /// <summary>
        /// Есть ли дочерности
        /// </summary>
        public bool IsHasChildren => Items != null && Items.Any();
    }
}
