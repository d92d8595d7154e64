using Architect.MobileApp.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Информация о бизнес-блоке
	/// </summary>
    public class Block
    {
        /// <summary>
        /// Идентификатор блока
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Название
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Короткое название
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Код(как того требует GUI)
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Описание блока
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Id изображения
        /// </summary>
        public Guid? ImageId { get; set; }

        /// <summary>
        /// Изображение блока
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// Статус блокировки
        /// </summary>
        public bool IsBlocked { get; set; }

        /// <summary>
        /// Вес
        /// </summary>
        public int Weight { get; set; }

        /// <summary>
        /// Дети а структуре дерева бизнесблока
        /// </summary>
        public IList<Block> Items { get; set; }

        /// <summary>
        /// Раздел
        /// </summary>
        public Section Section { get; set; }

        /// <summary>
        /// Категории
        /// </summary>
        public IList<Category> Categories { get; set; }

        /// <summary>
        /// Территориальные органы федеральных органов исполнительной власти и учреждения уголовно-исполнительной системы
        /// </summary>
        public bool IsAgenciesOfStateAuthorities { get; set; } = false;

        /// <summary>
        /// Есть ли изображение
        /// </summary>
        public bool IsHasImage => ImageId.HasValue;

        /// <summary>
        /// IsHasChildren
        /// </summary>
        public bool IsHasChildren => Items != null && Items.Any();

        /// <summary>
        /// Есть ли категории
        /// </summary>
        public bool IsHasCategories => Categories != null && Categories.Any();
    }

    /// <summary>
    /// Block list with a group name and weight, used as a grouping source. The base constructor
    /// copies the given blocks, so later changes to the source list do not show here.
    /// </summary>
    public class BlockGroup : List<Block>
    {
        public string Name { get; private set; }

        /// <summary>
        /// Name and Weight are set only through the constructor.
        /// </summary>
        public int Weight { get; private set; }

        public BlockGroup(string name, int weight, IList<Block> blocks) : base(blocks)
        {
            Name = name;
            Weight = weight;
        }
    }

    /// <summary>
    /// Информация о блоках статистики
    /// </summary>
    public class BlocksStatistics
    {
        /// <summary>
        /// Код блока
        /// </summary>
        public string Block { get; set; }

        /// <summary>
        /// Кол-во документов
        /// </summary>
        public int DocumentsCount { get; set; }
    }
}
