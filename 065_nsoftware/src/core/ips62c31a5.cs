/*
 * Specializes ips62c31n by passing an asterisk string to d when it is built.
 */
namespace nsoftware.core {
using nsoftware.core.j2cs;

internal class ips62c31a5 : ips62c31n {
  public ips62c31a5(object owner, object parent)
      : base(owner, parent) {
    d(ips62c31b.a("*"));
  }
}
}
