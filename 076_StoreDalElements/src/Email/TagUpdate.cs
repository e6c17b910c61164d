using System;
using System.Collections.Generic;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// Class representing a tag update represented by the message unique id
  /// and a list of tags
  /// </summary>
  [Serializable]
  public class TagUpdate {
    private int messageId;
    private List<TagOwner> tags;
    private long timeStamp;

    /// <summary>
    /// Constructor
    /// </summary>
    public TagUpdate() {
      // The list always exists, so Add never meets a null list.
      tags = new List<TagOwner>();
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageId">Unique id of message</param>
    /// <param name="tag">tag object to be added to tagupdate</param>
    /// <param name="timeStamp">timestamp</param>
    public TagUpdate(int messageId, TagOwner tag, long timeStamp) {
      this.messageId = messageId;
      tags = new List<TagOwner>();
      tags.Add(tag);
      this.timeStamp = timeStamp;
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="messageId">Unique id of message</param>
    /// <param name="tags">array of tag-objects to be added to tagupdate</param>
    /// <param name="timeStamp">timestamp</param>
    public TagUpdate(int messageId, TagOwner[] tags, long timeStamp) {
      this.messageId = messageId;
      // The given array is copied; a null array throws ArgumentNullException.
      this.tags = new List<TagOwner>(tags);
      this.timeStamp = timeStamp;
    }
    /// <summary>
    /// [Get / Set] Unique Id of message
    /// </summary>
    public int MessageId {
      get {
        return messageId;
      }
      set {
        messageId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Array of tags
    /// </summary>
    public TagOwner[] Tags {
      get {
        // Returns a copy each time, so changes to the array do not reach the update; use Add
        // instead.
        return tags.ToArray();
      }
      set {
        tags = new List<TagOwner>(value);
      }
    }
    /// <summary>
    /// [Get / Set] Unique timestamp of tag update
    /// </summary>
    public long TimeStamp {
      get {
        return timeStamp;
      }
      set {
        timeStamp = value;
      }
    }
    public void Add(TagOwner tag) {
      tags.Add(tag);
    }
  }
}
