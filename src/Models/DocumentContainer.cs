using System.Collections.Generic;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Контейнера документов
	/// </summary>
    public class DocumentContainer
    {
        /// <summary>
        /// Список документов
        /// </summary>
        public IEnumerable<Document> Items { get; set; }

        /// <summary>
        /// Общее количество документов
        /// </summary>
        public int ItemsTotalCount { get; set; }
    }
}
