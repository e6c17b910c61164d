/*
 * Declares the authentication modes a meta engine can use and the operations it offers: rebuilding
 * and merging its database, adding and removing messages per subindex, changing tags, reading
 * statistics and turning queries or message ids into search filters.
 */
namespace Search.Meta.Engine
{
    using System;
    using System.Collections.Generic;

    using Store.Dal.Elements.Email;

    [Serializable]
    public enum Authentication
    {
        WindowsProcess,
        WindowsCredentials,
        SqlServer
    }

    public interface IEngine
    {
        void RecreateDatabase();
        void Merge();
        void AddMessages(int subIndex, Dictionary<int, DetailedMessage> messages);
        void RemoveMessages(List<int> messageIds);
        void ChangeTags(List<TagUpdate> messages);
        SearchFilterInfo GetDocumentId(String[] indexList, String[] users, int messageId);
        DBInfo GetStatistics();
        SearchFilterInfo GetSearchFilter(String[] indexList, String[] users, SearchQuery tagsSearchQuery);
    }
}
