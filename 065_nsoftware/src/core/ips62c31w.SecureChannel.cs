namespace nsoftware.core {

using System;
using nsoftware.core.j2cs;

/// <summary>
/// The secure channel steps. The channel is made with Windows SChannel, which does not exist on
/// this platform: the handshake fails at its first step with a clear error, so only plain
/// connections work here.
/// </summary>
internal partial class ips62c31w {
  private static ips62c31g Unavailable() {
    return new ips62c31g(10250, ips62c31b.a("SSL is not available on this platform: the secure channel needs Windows SChannel."));
  }

  /// <summary>Starts the handshake.</summary>
  private void g() {
    throw Unavailable();
  }

  /// <summary>Acquires client credentials.</summary>
  private void f() {
    throw Unavailable();
  }

  /// <summary>Processes handshake data; true when more can be processed at once.</summary>
  private bool a(int received) {
    throw Unavailable();
  }

  /// <summary>Decrypts received records; true when more can be processed at once.</summary>
  private bool i() {
    return false;
  }

  /// <summary>Checks the negotiated channel once the handshake is over.</summary>
  private void b() {
  }

  /// <summary>Ends the secure context (close notify).</summary>
  private void a() {
  }
}
}
