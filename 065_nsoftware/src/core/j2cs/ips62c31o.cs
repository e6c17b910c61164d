using System;
using System.Threading;

namespace nsoftware.core.j2cs {
/// <summary>
/// Wait and notify on a lock object (Java's Object.wait/notifyAll); the caller holds the lock.
/// </summary>
class ips62c31o {
  /// <summary>Wakes every thread waiting on syncRoot.</summary>
  internal static void a(object syncRoot) {
    lock (syncRoot) {
      Monitor.PulseAll(syncRoot);
    }
  }

  /// <summary>Waits on syncRoot at most milliseconds.</summary>
  internal static void a(object syncRoot, int milliseconds) {
    lock (syncRoot) {
      Monitor.Wait(syncRoot, milliseconds);
    }
  }
}
}
