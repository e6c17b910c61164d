/*
 * Carries fixed figures about one message database: name, size texts, date, message count and
 * first and last message dates. The full constructor starts the total size equal to the database
 * size, and AddFSSize later adds a file-system size given in bytes.
 */
using System;


namespace Store.Dal.Elements {
  [Serializable]
  public class DBStatistics {
    private string dbName;
    private string dbSize;
    private string fsSize;
    private string totalSize;
    private DateTime dbDate;
    private int msgCount;
    private DateTime? firstDate;
    private DateTime? lastDate;

    public string DBName {
      get {
        return dbName;
      }
    }
    public string DBSize {
      get {
        return dbSize;
      }
    }
    public string FSSize {
      get {
        return fsSize;
      }
    }
    public string TotalSize {
      get {
        return totalSize;
      }
    }
    public DateTime DBDate {
      get {
        return dbDate;
      }
    }
    public int MessageCount {
      get {
        return msgCount;
      }
    }
    public DateTime? FirstMessageDate {
      get {
        return firstDate;
      }
    }
    public DateTime? LastMessageDate {
      get {
        return lastDate;
      }
    }

    public DBStatistics() {
      
    }

    /// <summary>
    /// FSSize stays empty and TotalSize equals DBSize until AddFSSize is called.
    /// </summary>
    public DBStatistics(string dbName, string dbSize, DateTime dbDate, int messageCount, DateTime? firstDate, DateTime? lastDate) {
      this.dbName = dbName;
      this.dbSize = dbSize;
      this.dbDate = dbDate;
      this.msgCount = messageCount;
      this.firstDate = firstDate;
      this.lastDate = lastDate;
      this.fsSize = String.Empty;
      this.totalSize = dbSize;
    }

    public void AddFSSize(long size) {
      // Bytes become whole megabytes with the fraction dropped: 5,242,880 bytes gives "5 MB".
      string tsize = Convert.ToString((long)(size / 1048576.0));
      this.fsSize = String.Format("{0} MB", tsize);
      // Reads the number before the first space of DBSize, so DBSize must start with a number, as
      // in "120 MB", or Convert throws.
      int dbsize = Convert.ToInt32(Convert.ToDouble(dbSize.Split(' ')[0]));
      int fssize = Convert.ToInt32(size / 1048576.0);
      // With DBSize "120 MB" and 5,242,880 bytes the total is "125 MB"; each call starts again
      // from DBSize, so a second call replaces the file size instead of adding to it.
      this.totalSize = String.Format("{0} MB", dbsize + fssize);
    }
  }
}
