/*
 * Keeps a separate map of tag ids to tags for each database id, stored lower-cased so that lookups
 * ignore case. Add fills the maps, GetTagId searches one database for a tag equal by value, and
 * GetDatabasesForTag runs that search over every database.
 */
using System;
using System.Collections.Generic;

namespace Store.Dal.Elements {
  /// <summary>
  /// This class is a simple wrapper class, that encapsulates
  /// all the bookkeeping of registering tags per databases.
  /// Tags are stored per database id (case insensitive) and tag id.
  /// </summary>
  [Serializable]
  public class TagsCollection {
    private Dictionary<string, Dictionary<int, Tag>> tagCollection;

    public TagsCollection() {
      tagCollection = new Dictionary<string, Dictionary<int, Tag>>();
    }

    private Dictionary<int, Tag> GetTagsInDatabase(string databaseId) {
      Dictionary<int, Tag> localTags;
      // An unknown database gives null, not an empty dictionary.
      if(tagCollection.TryGetValue(databaseId.ToLower(), out localTags))
        return localTags;
      return null;
    }

    public void Add(string databaseId, int tagId, Tag tag) {
      string key = databaseId.ToLower();
      if(!tagCollection.ContainsKey(key))
        tagCollection.Add(key, new Dictionary<int, Tag>());
      // Dictionary.Add throws if the tag id already exists in this database.
      tagCollection[key].Add(tagId, tag);
    }
    public void Add(string databaseId, int[] tagIds, Tag[] tags) {
      // Pairs the two arrays by index, so tags must be at least as long as tagIds.
      for(int i = 0; i < tagIds.Length; i++) {
        this.Add(databaseId, tagIds[i], tags[i]);
      }
    }

    public int? GetTagId(Guid databaseId, Tag tag) {
      // Guid.ToString yields lowercase hex, which matches the lower-cased keys.
      Dictionary<int, Tag> localTags = this.GetTagsInDatabase(databaseId.ToString());
      if(localTags != null) {
        int? thetagid = null;
        foreach(var kvp in localTags) {
          // Linear scan using Tag.Equals; the first matching entry wins.
          if(kvp.Value.Equals(tag)) {
            thetagid = kvp.Key;
            break;
          }
        }
        return thetagid;
      }
      return null;
    }

    public Guid[] GetDatabasesForTag(Tag tag) {
      if(this.tagCollection != null) {
        List<Guid> dbids = new List<Guid>();
        foreach(var tdc in this.tagCollection) {
          // Every key must parse as a Guid, so a database id added as other text makes this throw.
          Guid databaseId = new Guid(tdc.Key);
          if(this.GetTagId(databaseId, tag).HasValue)
            dbids.Add(databaseId);
        }
        return dbids.ToArray();
      } else
        throw new Exception("TagCollection is not initialised");
    }
  }
}
