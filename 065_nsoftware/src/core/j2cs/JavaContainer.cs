/*
 * Construction leaves count at zero and items null.
 */
using System.Collections;

namespace nsoftware.core.j2cs{
class JavaContainer {
  private int count;
  private ArrayList items;
  internal JavaContainer() {
    this.count = 0;
    this.items = null;
  }
}
} //package
