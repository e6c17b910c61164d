/*
 * A list backed by an ArrayList with Java-style names. Indexes outside 0 to Size()-1 throw
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections;
using System.Text;

namespace nsoftware.core.j2cs{
class JavaVector {
  private ArrayList items = new ArrayList();
  internal JavaVector() {
  }
  internal int Size() {
    int count = items.Count;
    return count;
  }
  internal void Add(Object item) {
    items.Add(item);
  }
  internal Object ElementAt(int index) {
    Object item = items[index];
    return item;
  }
  internal void RemoveAt(int index) {
    items.RemoveAt(index);
  }
  /// <summary>
  /// Elements 1 and 2 give "[1, 2]", and an empty list gives "[]". A null element throws at its
  /// ToString call.
  /// </summary>
  public override String ToString() {
    StringBuilder builder = new StringBuilder();
    builder.Append('[');
    for (int i = 0; i < items.Count; i++) {
      if (i > 0) {
        builder.Append(", ");
      }
      builder.Append(items[i].ToString());
    }
    builder.Append(']');
    String result = builder.ToString();
    return result;
  }
}
} //package
