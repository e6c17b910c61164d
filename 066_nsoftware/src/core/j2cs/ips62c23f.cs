using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// The SMTP engine's text value: a JavaString whose characters stand for single bytes (see
/// ips62c23a0). The static a overloads convert between .NET strings and this type and join two
/// values.
/// </summary>
class ips62c23f : JavaString {

  internal ips62c23f(String value) : base(value) {
  }

  /// <summary>Wraps a .NET string; null stays null.</summary>
  public static ips62c23f a(String value) {
	return value == null ? null : new ips62c23f(value);
  }

  /// <summary>Unwraps to a .NET string; null stays null.</summary>
  public static String a(JavaString value) {
	return JavaString.ToText(value);
  }

  /// <summary>Joins two values; a null side counts as empty.</summary>
  public static ips62c23f a(JavaString left, JavaString right) {
	return new ips62c23f((left == null ? "" : left.ToString()) + (right == null ? "" : right.ToString()));
  }

  /// <summary>Length in characters.</summary>
  internal int b() {
	return Length;
  }

  /// <summary>Character at index.</summary>
  internal char b(int index) {
	return CharAt(index);
  }

  /// <summary>Index of a character, or -1.</summary>
  internal int b(char value) {
	return IndexOf(value);
  }

  /// <summary>True when the text ends with value.</summary>
  internal bool b(String value) {
	return ToString().EndsWith(value, StringComparison.Ordinal);
  }

  /// <summary>True when the text starts with value.</summary>
  internal bool g(String value) {
	return ToString().StartsWith(value, StringComparison.Ordinal);
  }

  /// <summary>True when the text equals value, case ignored.</summary>
  internal bool c(String value) {
	return String.Compare(ToString(), value, StringComparison.OrdinalIgnoreCase) == 0;
  }

  /// <summary>The text in lower case.</summary>
  internal String c() {
	return ToString().ToLowerInvariant();
  }

  /// <summary>Index of value, or -1.</summary>
  internal int f(String value) {
	return IndexOf(value);
  }

  /// <summary>Index of value at or after start, or -1.</summary>
  internal int a(String value, int start) {
	return IndexOf(value, start);
  }

  /// <summary>Last index of value, or -1.</summary>
  internal int d(String value) {
	return LastIndexOf(value);
  }

  /// <summary>Text from start to the end.</summary>
  internal String a(int start) {
	return Substring(start);
  }

  /// <summary>Text from start up to (not including) end.</summary>
  internal String a(int start, int end) {
	return Substring(start, end);
  }
}
}
