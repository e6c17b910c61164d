namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Index of the archived-e-mails audit filter combo (comboFilterList).
    /// </summary>
    public enum FilterBy
    {
        Filter_ArchivedDate = 0,
        Filter_ArchiveStore = 1
    }
}
