using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Объект поиска
    /// </summary>
    [Table("SearchObjects")]
    public class SearchObject : DbEntity
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public SearchObject()
        {
            // Index and PageSize are not stored in the table, so every loaded or new object starts
            // at page 1 of 30.
            Index = 1;
            PageSize = 30;
        }

        /// <summary>
        /// Название поиска (уникальное)
        /// </summary>
        [Unique]
        public string Name { get; set; }

        /// <summary>
        /// Сфера правового регулирования
        /// </summary>
        public string Block { get; set; }

        /// <summary>
        /// Категирия правового регулирования
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Тип поиска по номеру
        /// </summary>
        public int NumberSearchType { get; set; }

        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// ЕО номер
        /// </summary>
        public string EoNumber { get; set; }

        /// <summary>
        /// Текст в документе
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Дата документа, начальная
        /// </summary>
        public DateTime? DocumentDateFrom { get; set; }

        /// <summary>
        /// Дата документа, конечная
        /// </summary>
        public DateTime? DocumentDateTo { get; set; }

        /// <summary>
        /// Дата публикации, начальная
        /// </summary>
        public DateTime? PublishDateFrom { get; set; }

        /// <summary>
        /// Дата публикации, конечная
        /// </summary>
        public DateTime? PublishDateTo { get; set; }

        /// <summary>
        /// Номер регистрации в Минюсте
        /// </summary>
        public string RegNumber { get; set; }

        /// <summary>
        /// Дата регистрации в Минюсте, начальная
        /// </summary>
        public DateTime? RegDateFrom { get; set; }

        /// <summary>
        /// Дата регистрации в Минюсте, конечная
        /// </summary>
        public DateTime? RegDateTo { get; set; }

        /// <summary>
        /// Орган власти
        /// </summary>
        public Guid? SignatoryAuthorityId { get; set; }

        /// <summary>
        /// Типы документов (коллекция id, разделенных запятой)
        /// </summary>
        public string DocumentTypes { get; set; }

        /// <summary>
        /// Индекс
        /// </summary>
        [Ignore]
        public int Index { get; set; }

        /// <summary>
        /// Размер страницы
        /// </summary>
        [Ignore]
        public int PageSize { get; set; }

        /// <summary>
        /// Параметр сортировки
        /// </summary>
        public int? SortedBy { get; set; }

        /// <summary>
        /// Направление сортировки
        /// </summary>
        public int? SortDestination { get; set; }

        /// <summary>
        /// Получить строку с параметрами
        /// </summary>
        /// <returns></returns>
        public string GetRequestString()
        {
            // Codes and dates go into the query as they are; the typed values are URL-escaped.
            List<string> stringList = new List<string>();

            if (!string.IsNullOrEmpty(Block))
            {
                stringList.Add($"Block={Block}");
            }

            if (!string.IsNullOrEmpty(Category))
            {
                stringList.Add($"Category={Category}");
            }

            // NumberSearchType, Index and PageSize are always added, so the list is never empty.
            // Aggregate would throw on an empty sequence. Defaults alone give
            // "NumberSearchType=0&Index=1&PageSize=30".
            stringList.Add($"NumberSearchType={NumberSearchType}");

            if (!string.IsNullOrEmpty(Number))
            {
                stringList.Add($"Number={Uri.EscapeDataString(Number)}");
            }

            if (!string.IsNullOrEmpty(DocumentName))
            {
                // The local name differs from the server key: DocumentName is sent as "Name".
                stringList.Add($"Name={Uri.EscapeDataString(DocumentName)}");
            }

            if (!string.IsNullOrEmpty(EoNumber))
            {
                stringList.Add($"EoNumber={Uri.EscapeDataString(EoNumber)}");
            }

            if (DocumentDateFrom != null)
            {
                // Dates use a fixed dd.MM.yyyy form whatever the device culture, for example 5
                // March 2021 becomes "05.03.2021". Time of day is dropped.
                stringList.Add($"DocumentDateFrom={DocumentDateFrom.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (DocumentDateTo != null)
            {
                stringList.Add($"DocumentDateTo={DocumentDateTo.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (PublishDateFrom != null)
            {
                stringList.Add($"PublishDateFrom={PublishDateFrom.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (PublishDateTo != null)
            {
                stringList.Add($"PublishDateTo={PublishDateTo.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (!string.IsNullOrEmpty(RegNumber))
            {
                // Registration fields are sent under "Jd"-prefixed keys.
                stringList.Add($"JdRegNumber={Uri.EscapeDataString(RegNumber)}");
            }

            if (RegDateFrom != null)
            {
                stringList.Add($"JdRegDateFrom={RegDateFrom.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (RegDateTo != null)
            {
                stringList.Add($"JdRegDateTo={RegDateTo.Value.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture)}");
            }

            if (SignatoryAuthorityId != null)
            {
                stringList.Add($"SignatoryAuthorityId={SignatoryAuthorityId.Value}");
            }

            if (!string.IsNullOrEmpty(Text))
            {
                stringList.Add($"DocumentText={Uri.EscapeDataString(Text)}");
            }

            if (!string.IsNullOrEmpty(DocumentTypes))
            {
                // Each comma-separated id becomes its own repeated key: "a,b" gives
                // "DocumentTypes=a&DocumentTypes=b". Spaces around ids are kept.
                var documentTypeIds = DocumentTypes.Split(',');
                foreach (var documentTypeId in documentTypeIds)
                {
                    stringList.Add($"DocumentTypes={documentTypeId}");
                }
            }

            if (SortedBy != null)
            {
                stringList.Add($"SortedBy={SortedBy.Value}");
            }

            if (SortDestination != null)
            {
                stringList.Add($"SortDestination={SortDestination.Value}");
            }

            stringList.Add($"Index={Index}");
            stringList.Add($"PageSize={PageSize}");

            // Joins with "&" only. The caller adds the leading "?".
            return stringList.Aggregate((a, b) => a + "&" + b);
        }
    }
}
