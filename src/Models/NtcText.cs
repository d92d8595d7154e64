namespace Architect.MobileApp.Models
{
    /// <summary>
	/// Модель текста НПА
	/// </summary>
    public class NtcText
    {
        /// <summary>
        /// Текст НПА
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Статус
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Ошибка
        /// </summary>
        public string Error { get; set; }
    }
}
