using System;

namespace Store.Dal.Elements.Email {
  /// <summary>
  /// Container of updates, this class contains new messages,
  /// tag updates and deleted messages
  /// </summary>
  [Serializable]
  public class ResultSet {
    private GenericMessage[] newMessages;
    private TagUpdate[] tagUpdates;
    private DeletedMessage[] deletedMessages;

    /// <summary>
    /// Default constructor
    /// </summary>
    public ResultSet() {
      newMessages = null;
      deletedMessages = null;
      tagUpdates = null;
    }
    /// <summary>
    /// Overloaded constructor
    /// </summary>
    /// <param name="newMessages">GenericMessage[]</param>
    /// <param name="tagUpdates">TagUpdate[]</param>
    /// <param name="deletedMessages">DeletedMessage[]</param>
    public ResultSet(GenericMessage[] newMessages, TagUpdate[] tagUpdates, DeletedMessage[] deletedMessages) {
      this.newMessages = newMessages;
      this.tagUpdates = tagUpdates;
      this.deletedMessages = deletedMessages;
    }
    /// <summary>
    /// Get / Set array of new messages
    /// </summary>
    public GenericMessage[] NewMessages {
      get {
        return newMessages;
      }
      set {
        newMessages = value;
      }
    }
    /// <summary>
    /// Get / Set array of TagUpdate classes
    /// </summary>
    public TagUpdate[] TagUpdates {
      get {
        return tagUpdates;
      }
      set {
        tagUpdates = value;
      }
    }
    /// <summary>
    /// Get / Set array of DeletedMessage classes
    /// </summary>
    public DeletedMessage[] DeletedMessages {
      get {
        return deletedMessages;
      }
      set {
        deletedMessages = value;
      }
    }
  }
}
