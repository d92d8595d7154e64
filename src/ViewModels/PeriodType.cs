namespace Architect.MobileApp.ViewModels
{
    /// <summary>
    /// Период поиска: индексы периодов BlockPage (BlockViewModel.FillSearchTypes)
    /// </summary>
    public enum PeriodType
    {
        All = 0,
        Day = 1,
        Week = 2,
        Month = 3
    }
}
