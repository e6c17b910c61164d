using System;

namespace Store.Dal.Elements {
  /// <summary>
  /// Class representing a message tag
  /// </summary>
  [Serializable]
  public class Tag : IComparable, IEquatable<Tag> {
    private TagType tagType;
    private string tagId;
    private string tagValue;

    /// <summary>
    /// [Get / Set] Get tag type of underlying data
    /// </summary>
    public TagType Type {
      get {
        return tagType;
      }
      set {
        tagType = value;
      }
    }
    /// <summary>
    /// [Get / Set] Get tag name value
    /// </summary>
    public string Name {
      get {
        return tagId;
      }
      set {
        tagId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Get tag value value
    /// </summary>
    public string Value {
      get {
        return tagValue;
      }
      set {
        tagValue = value;
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public Tag() {
    }

    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="type">Tag type</param>
    /// <param name="name">Tag name</param>
    /// <param name="value">Tag value</param>
    public Tag(TagType type, string name, string value) {
      tagType = type;
      tagId = name;
      tagValue = value;
    }

    /// <summary>
    /// Predefined system tag representing spam
    /// </summary>
    public static Tag SpamTag = new Tag(TagType.System, "SPAM", "SPAM");

    /// <summary>
    /// Overridden ToString() method
    /// </summary>
    /// <returns>String representation of tag</returns>
    public override string ToString() {
      string typeName = string.Empty;
      // Any type outside the three listed values yields an empty type name in the text.
      switch(tagType) {
        case TagType.Custom: typeName = "custom tag"; break;
        case TagType.System: typeName = "system tag"; break;
        case TagType.User: typeName = "user label"; break;
      }
      return "["+typeName+", '"+tagId+"', '"+tagValue+"']";
    }
    
    #region IComparable Members

    /// <summary>
    /// Orders tags by type, then name, then value; returns 0 only for equal tags, so it also
    /// serves as an equality test.
    /// </summary>
    public int CompareTo(object obj) {
      int ret = -1;
      if(obj.GetType() == typeof(Tag)) {
        Tag tag = (Tag)obj;
        ret = this.tagType.CompareTo(tag.Type);
        if(ret == 0)
          ret = string.CompareOrdinal(this.tagId, tag.Name);
        if(ret == 0)
          ret = string.CompareOrdinal(this.tagValue, tag.tagValue);
      }
      return ret;
    }

    #endregion

    #region IEquatable<Tag> Members

    /// <summary>
    /// Same three-field test as CompareTo; a null argument throws.
    /// </summary>
    public bool Equals(Tag other) {
      return this.tagId == other.Name && this.tagType == other.Type && this.tagValue == other.tagValue;
    }

    #endregion
  }
}
