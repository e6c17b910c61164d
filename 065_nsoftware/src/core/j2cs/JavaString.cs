/*
 * Wraps a .NET string behind Java-style names and semantics. The byte constructors decode with
 * Encoding.Default and GetBytes encodes with it, so what byte values mean depends on the machine's
 * code page. ToText and FromText map null to null in both directions.
 */
using System;
using System.Text;
using System.Web;

namespace nsoftware.core.j2cs{
class JavaString : IComparable {

  private String text;

  internal int Length {
    get {
      int result = text.Length;
      return result;
    }
  }
  internal JavaString(String value) {
    text = value;
  }
  internal JavaString(byte[] bytes) {
    // Decodes the whole array. The offset overload below decodes only count bytes from offset.
    text = Encoding.Default.GetString(bytes, 0, bytes.Length);
  }
  internal JavaString(byte[] bytes, int offset, int count) {
    text = Encoding.Default.GetString(bytes, offset, count);
  }
  public static String ToText(JavaString value) {
    String result = (value) != null? value.text: null;
    return result;
  }
  public static JavaString FromText(String value) {
    JavaString result = (value) != null? new JavaString(value): null;
    return result;
  }
  public static JavaString Concat(JavaString left, JavaString right) {
    // A null side is rendered as the text "null", so Concat(null, "x") gives "nullx".
    JavaString result = new JavaString((left == null? "null": left.text) + (right == null? "null": right.text));
    return result;
  }
  internal char CharAt(int index) {
    char result = text[index];
    return result;
  }
  internal String Substring(int beginIndex) {
    String result = text.Substring(beginIndex);
    return result;
  }
  internal String Substring(int beginIndex, int endIndex) {
    // The second argument is an end index, not a length. For "abcdefg", Substring(2, 5) passes
    // length 3 and returns "cde".
    String result = text.Substring(beginIndex, endIndex - beginIndex);
    return result;
  }
  internal String ToUpperCase() {
    // ToUpper and ToLower follow the current culture's casing rules.
    String result = text.ToUpper();
    return result;
  }
  internal String ToLowerCase() {
    String result = text.ToLower();
    return result;
  }
  internal JavaString Trim() {
    JavaString result = FromText(text.Trim());
    return result;
  }
  internal int IndexOf(String value) {
    int result = text.IndexOf(value);
    return result;
  }
  internal int IndexOf(String value, int startIndex) {
    int result = text.IndexOf(value, startIndex);
    return result;
  }
  internal int IndexOf(char value) {
    int result = text.IndexOf(value);
    return result;
  }
  internal int IndexOf(char value, int startIndex) {
    int result = text.IndexOf(value, startIndex);
    return result;
  }
  internal int LastIndexOf(char value) {
    int result = text.LastIndexOf(value);
    return result;
  }
  internal int LastIndexOf(String value) {
    int result = text.LastIndexOf(value);
    return result;
  }
  internal int LastIndexOf(char value, int startIndex) {
    int result = text.LastIndexOf(value, startIndex);
    return result;
  }
  internal bool StartsWith(String value) {
    bool result = text.StartsWith(value);
    return result;
  }
  internal bool EndsWith(String value) {
    bool result = text.EndsWith(value);
    return result;
  }
  public override bool Equals(Object value) {
    // Unwraps a JavaString, so it compares equal to a plain string with the same text.
    if (value is JavaString) {value = ((JavaString)value).text;}
    bool result = text.Equals(value);
    return result;
  }
  public override int GetHashCode() {
    int result = text.GetHashCode();
    return result;
  }
  internal bool EqualsText(String value) {
    bool result = text.Equals(value);
    return result;
  }
  internal bool EqualsIgnoreCase(String value) {
    // The case-insensitive comparison uses the current culture.
    bool result = String.Compare(text, value, true) == 0;
    return result;
  }
  public int CompareTo(Object value) {
    // After unwrapping, String.CompareTo throws ArgumentException for any non-string argument.
    if (value is JavaString) {value = ((JavaString)value).text;}
    int result = text.CompareTo(value);
    return result;
  }
  internal byte[] GetBytes() {
    byte[] result = Encoding.Default.GetBytes(text);
    return result;
  }
  public override String ToString() {
    String result = text;
    return result;
  }
}
} //package
