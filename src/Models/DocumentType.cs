using System;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// МодельЗависимостиКатегорий
	/// </summary>
    public class DocumentType
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }
    }
}
