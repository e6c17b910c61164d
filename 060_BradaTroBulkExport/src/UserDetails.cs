namespace BradaTroBulkExport
{
    /// <summary>
    /// The display names and addresses of a sender or recipient list, joined with ", ".
    /// Both start empty: GetDisplayName compares them with String.Empty.
    /// </summary>
    public class UserDetails
    {
        private string displayName = string.Empty;
        private string altText = string.Empty;

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string AltText
        {
            get { return altText; }
            set { altText = value; }
        }
    }
}
