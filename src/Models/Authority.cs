using System;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Орган власти/протокола
    /// </summary>
    public class Authority
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }
    }
}
