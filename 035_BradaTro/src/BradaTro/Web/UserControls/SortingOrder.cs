namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Index of the archived-e-mails audit sort-order combo (comboOrder).
    /// </summary>
    public enum SortingOrder
    {
        Sorting_ASCENDING = 0,
        Sorting_DESCENDING = 1
    }
}
