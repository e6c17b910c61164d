namespace Store.Core
{
    public interface IStoreUpload : DLE.Base.IDalUpload
    {
        /// <summary>
        /// Guid of the destination store, held as a string.
        /// </summary>
        string DestStoreGuid
        {
            get;
            set;
        }

        /// <summary>
        /// Type of the DLE data item being uploaded (SPSettings.xml's provider type).
        /// </summary>
        string ItemType
        {
            get;
            set;
        }
    }
}
