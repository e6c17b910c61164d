using System;

namespace Store.Dal.Elements {
  /// <summary>
  /// Class representing a message folder
  /// </summary>
  [Serializable]
  public class Folder : IComparable, IEquatable<Folder> {
    private string folderId;
    private string folderName;
    private string folderValue;
    private DateTime? folderDate;

    public Folder() {
    }
    public Folder(string folderId, string folderName, string folderValue, DateTime? folderDate) {
      this.folderId = folderId;
      this.folderName = folderName;
      this.folderValue = folderValue;
      this.folderDate = folderDate;
    }
    /// <summary>
    /// [Get / Set] Get unique id of folder
    /// </summary>
    public string FolderId {
      get {
        return folderId;
      }
      set {
        folderId = value;
      }
    }
    /// <summary>
    /// [Get / Set] Folder value
    /// </summary>
    public string FolderValue {
      get {
        return folderValue;
      }
      set {
        folderValue = value;
      }
    }
    /// <summary>
    /// [Get / Set] Name of folder
    /// </summary>
    public string FolderName {
      get {
        return folderName;
      }
      set {
        folderName = value;
      }
    }
    /// <summary>
    /// [Get / Set] Folder representing timestamp of added message of a personal folder
    /// </summary>
    public DateTime? FolderDate {
      get {
        return folderDate;
      }
      set {
        folderDate = value;
      }
    }

    /// <summary>
    /// Overridden ToString() method
    /// </summary>
    /// <returns>String representation of folder</returns>
    public override string ToString() {
      // A missing date prints as "no date present" instead of throwing.
      return string.Format("Folder [ID: {0}, name: {1}, value: {2}, date: {3}]", this.folderId, this.folderName, this.folderValue, this.folderDate.HasValue?this.folderDate.Value.ToString("yyyyMMdd HH:mm:ss"):"no date present");
    }

    #region IComparable Members

    /// <summary>
    /// Orders by FolderId, then FolderName, then FolderValue (ordinal); a null argument
    /// throws.
    /// </summary>
    public int CompareTo(object obj) {
      int ret = -1;
      if(obj.GetType() == typeof(Folder)) {
        Folder folder = (Folder)obj;
        ret = string.CompareOrdinal(this.folderId, folder.FolderId);
        if(ret == 0)
          ret = string.CompareOrdinal(this.folderName, folder.FolderName);
        if(ret == 0)
          ret = string.CompareOrdinal(this.folderValue, folder.FolderValue);
      }
      return ret;
    }

    #endregion

    #region IEquatable<Folder> Members

    /// <summary>
    /// Ignores FolderValue, so two folders can be Equal while CompareTo returns nonzero; a null argument
    /// throws.
    /// </summary>
    public bool Equals(Folder other) {
      return this.folderId == other.FolderId && this.folderName == other.FolderName;
    }

    #endregion
  }
}
