using System;

namespace nsoftware.core.j2cs {
/// <summary>
/// System helpers (Java's System class): clock in milliseconds and array copy.
/// </summary>
class ips62c31l {
  private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

  /// <summary>Milliseconds since 1970 (UTC).</summary>
  internal static long a() {
    return (long)(DateTime.UtcNow - epoch).TotalMilliseconds;
  }

  /// <summary>Copies length items from source at sourceIndex to target at targetIndex.</summary>
  internal static void a(Array source, int sourceIndex, Array target, int targetIndex, int length) {
    Array.Copy(source, sourceIndex, target, targetIndex, length);
  }
}
}
