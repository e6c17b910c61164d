using System;
using System.Collections;

namespace nsoftware.core.j2cs {
/// <summary>
/// A growable list of objects (Java's Vector).
/// </summary>
class ips62c31j {
  private ArrayList items = new ArrayList();

  /// <summary>Appends item.</summary>
  internal void a(object item) {
    items.Add(item);
  }

  /// <summary>The number of items.</summary>
  internal int a() {
    return items.Count;
  }

  /// <summary>Item at index.</summary>
  internal object b(int index) {
    return items[index];
  }

  /// <summary>Cuts or pads the list to size items.</summary>
  internal void a(int size) {
    if (size < items.Count) {
      items.RemoveRange(size, items.Count - size);
    }
    while (items.Count < size) {
      items.Add(null);
    }
  }
}
}
