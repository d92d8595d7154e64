using System;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Раздел бизнес-блока
    /// </summary>
    public class Section
    {
        /// <summary>
        /// Id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Вес
        /// </summary>
        public int Weight { get; set; }
    }
}
