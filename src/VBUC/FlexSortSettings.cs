namespace Miberia.Web.VBUC
{
    /// <summary>
    /// The orders a FlexComparer sorts by.
    /// </summary>
    public enum FlexSortSettings
    {
        SortGenericAscending = 1,
        SortGenericDescending,
        SortNumericAscending,
        SortNumericDescending,
        SortStringNoCaseAscending,
        SortStringNoCaseDescending,
        SortDateAscending,
        SortDateDescending
    }
}
