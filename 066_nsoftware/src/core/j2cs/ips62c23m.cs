using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// Steps through a list of items (Java's Enumeration).
/// </summary>
abstract class ips62c23m {
  /// <summary>True while items remain.</summary>
  internal abstract bool bd();

  /// <summary>The next item.</summary>
  internal abstract String bc();
}
}
