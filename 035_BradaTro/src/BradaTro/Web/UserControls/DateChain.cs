namespace BradaTro.Web.UserControls
{
    /// <summary>
    /// Index of the audit date-range combo (comboFilterDateList): any, is exactly, is before, is after this day.
    /// </summary>
    public enum DateChain
    {
        DateChain_ANY = 0,
        DateChain_ISEXACTLY = 1,
        DateChain_ISBEFORE = 2,
        DateChain_ISAFTER = 3
    }
}
