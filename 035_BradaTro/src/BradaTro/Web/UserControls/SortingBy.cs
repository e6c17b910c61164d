namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Index of the archived-e-mails audit sort-column combo (comboSortBy).
    /// </summary>
    public enum SortingBy
    {
        Sorting_IMPORTDATE = 0,
        Sorting_NAME = 1,
        Sorting_COUNT = 2
    }
}
