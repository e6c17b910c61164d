/*
 * Chains appends onto a StringBuilder and returns this each time. The parameterless and string
 * constructors start with capacity 2048. ToJavaString copies the current contents into a new
 * JavaString.
 */
using System;
using System.Text;

namespace nsoftware.core.j2cs{
class JavaStringBuffer {
  private StringBuilder buffer;
  internal JavaStringBuffer(String value) : this() {
    Append(value);
  }
  internal JavaStringBuffer() : this(2048) {
  }
  internal JavaStringBuffer(int capacity) {
    buffer = new StringBuilder(capacity);
  }
  public virtual JavaStringBuffer Append(Object value) {
    // Calls ToString on the argument, so a null object throws NullReferenceException.
    JavaStringBuffer result = Append(value.ToString());
    return result;
  }
  public virtual JavaStringBuffer Append(String value) {
    buffer.Append(value);
    JavaStringBuffer result = this;
    return result;
  }
  public virtual JavaStringBuffer Append(char value) {
    buffer.Append(value);
    JavaStringBuffer result = this;
    return result;
  }
  public JavaString ToJavaString() {
    JavaString result = JavaString.FromText(buffer.ToString());
    return result;
  }
}
} //package
