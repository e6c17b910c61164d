/*
 * Holds certificate settings and a native certificate context for its owner: a store name kept as
 * bytes (default "MY"), validity days, key length, key type and a provider name, plus the defaults
 * that a() restores. Named settings arrive through ay, which reads or writes four of these values
 * by name and hands any other name to the base class. t and p export the certificate behind the
 * native pointer l, with t wrapping p's raw bytes in BEGIN/END CERTIFICATE lines. Store names
 * reported to the delegate in le are written to the StringWriter z and passed on to the owner aa
 * when it is an ips62c31bj.
 */
namespace nsoftware.core {

using System;
using nsoftware.core.j2cs;

internal partial class ips62c31an : ips62c31ac, ips62c31bg {
  /// <summary>
  /// Resets the store name, the value set by c and the context through their own setters before the
  /// base class disposes.
  /// </summary>
  internal override void az(bool disposing) {
    a(ips62c31b.a((string)null));
    c((ips62c31b)null);
    a((object)null);
    base.az(disposing);
  }

  /// <summary>
  /// A null name falls back to ips62c31ac.d, and the name is kept in e as the bytes that
  /// ips62c31a.b produces.
  /// </summary>
  internal void a(ips62c31b storeName) {
    a(ips62c31a.b(storeName == null ? ips62c31ac.d : storeName));
  }

  internal void a(byte[] store) {
    e = store;
  }

  /// <summary>
  /// Drops the current context first, then passes the store bytes e and the new name h to ab.a by
  /// reference, so that call can replace h.
  /// </summary>
  internal void c(ips62c31b value) {
    a((object)null);
    h = ips62c31b.a(value == null ? ips62c31ac.d : value);
    ab.a(this, e, ref h, true);
  }

  internal System.Int32 i() {
    System.Int32 days;
    days = lj;
    return days;
  }

  internal void b(System.Int32 days) {
    lj = days;
  }

  internal System.Int32 k() {
    System.Int32 length;
    length = o;
    return length;
  }

  internal void d(System.Int32 length) {
    o = length;
  }

  internal System.Int32 n() {
    System.Int32 keyType;
    keyType = m;
    return keyType;
  }

  /// <summary>
  /// Only 1 and 2 are accepted; any other value throws ips62c31g with code 202 and leaves m
  /// unchanged.
  /// </summary>
  internal void c(System.Int32 keyType) {
    if (keyType != 2 && keyType != 1) {
      throw new ips62c31g(202, ips62c31b.a("KeyType must be either 1 or 2."));
    }

    m = keyType;
  }

  internal System.String d() {
    System.String provider;
    provider = lk;
    return provider;
  }

  internal void a(System.String provider) {
    lk = provider;
  }

  /// <summary>
  /// Returns ips62c31ac.b when no context is loaded; otherwise the body is p's bytes passed through
  /// ips62c31a.a with mode 1, between the header and footer lines.
  /// </summary>
  internal unsafe byte[] t() {
    ips62c31m writer;
    byte[] result;
    if (l == null) {
      result = ips62c31ac.b;
    }
    else {
      writer = new ips62c31m();
      writer.a(ips62c31a.b(ips62c31b.a("-----BEGIN CERTIFICATE-----\r\n")));
      writer.e(ips62c31a.a(1, p()));
      writer.e(ips62c31a.b(ips62c31b.a("\r\n-----END CERTIFICATE-----\r\n")));
      result = writer.d();
    }

    return result;
  }

  internal unsafe byte[] p() {
    byte[] bytes;
    byte[] result;
    if (l == null) {
      result = ips62c31ac.b;
    }
    else {
      // Copies l->c bytes from the native address l->b into a new managed array, so the result no
      // longer depends on the native memory.
      bytes = new byte[(System.Int32)(l->c)];
      fixed (byte* target =&bytes[0]) {
        ips62c31bx.RtlMoveMemory(target, l->b, bytes.Length);
      }

      result = bytes;
    }

    return result;
  }

  internal void a(byte[] buffer, System.Int32 offset, System.Int32 count) {
    b(ips62c31a.c(buffer, offset, count));
  }

  private ips62c31as.da le;

  /// <summary>
  /// Native certificate context; null means none is loaded, and t, p and ag all read it.
  /// </summary>
  internal unsafe ips62c31bm* l;

  private byte[] e = ips62c31a.b(ips62c31b.a("MY"));

  private System.Int32 f = 0;

  private System.String lg = "";

  public System.Int32 ad() {
    System.Int32 value;
    value = f;
    return value;
  }

  public ips62c31b ae() {
    ips62c31b value;
    value = ips62c31b.a(lg);
    return value;
  }

  internal object g() {
    object context;
    context = ag();
    return context;
  }

  internal void a(object context) {
    af(context);
  }

  public unsafe object ag() {
    object context;
    context = (System.IntPtr)l;
    return context;
  }

  private System.String h = "";

  private System.String lh = "";

  internal void b(System.String value) {
    if (null == value) {
      value = "";
    }

    // The text is converted by ips62c31a.a with mode 8 before it is stored in lh; a() seeds it
    // with the current tick count.
    lh = ips62c31b.a(ips62c31a.a(8, ips62c31b.a(value)));
  }

  private System.String j = "";

  private System.String li = "";

  private System.Int32 m = 1;

  private System.Int32 lj = 365;

  private System.Int32 o = 1024;

  private System.Int32 lc = 0;

  private ips62c31g ld;

  private System.String lk = "Microsoft Base Cryptographic Provider v1.0";

  private System.String q = "";

  private System.Int32 lf = 65537;

  private System.String r = "";

  private System.String s = "";

  private System.Int32 ll = 0;

  private System.Int32 u = 1024;

  private System.String v = "";

  private byte[] w = ips62c31ac.b;

  private byte[] x = ips62c31ac.b;

  private byte[] y = ips62c31ac.b;

  private System.IO.StringWriter z = null;

  private ips62c31bj aa;

  private ips62c31as ab = new ips62c31as();

  /// <summary>
  /// Month abbreviations at indexes 1 to 12, with an empty entry at 0 so a month number indexes the
  /// array directly.
  /// </summary>
  private System.String[] ac = new System.String[13];

  /// <summary>
  /// owner is kept in aa only when it is an ips62c31bj, while parent goes to the base class; the
  /// constructor ends with a() so every default is in place.
  /// </summary>
  internal ips62c31an(object owner, object parent)
      : base(parent) {
    if (owner is ips62c31bj) {
      aa = (ips62c31bj)owner;
    }

    le = new ips62c31as.da(a);
    ac[0] = "";
    ac[1] = "Jan";
    ac[2] = "Feb";
    ac[3] = "Mar";
    ac[4] = "Apr";
    ac[5] = "May";
    ac[6] = "Jun";
    ac[7] = "Jul";
    ac[8] = "Aug";
    ac[9] = "Sep";
    ac[10] = "Oct";
    ac[11] = "Nov";
    ac[12] = "Dec";
    a();
  }

  /// <summary>
  /// Synchronized add and remove of handlers on le.
  /// </summary>
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  [System.Runtime.CompilerServices.SpecialName]
  private void b(ips62c31as.da handler) {
    le += handler;
  }

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  [System.Runtime.CompilerServices.SpecialName]
  private void a(ips62c31as.da handler) {
    le -= handler;
  }

  /// <summary>
  /// Restores the defaults, including u at 1024 and lf at 65537, and seeds lh through b(string)
  /// with the current DateTime tick count.
  /// </summary>
  private void a() {
    lc = 0;
    q = ips62c31b.a(ips62c31ac.d);
    lf = 65537;
    h = ips62c31b.a(ips62c31ac.d);
    r = ips62c31b.a(ips62c31ac.d);
    w = ips62c31ac.b;
    u = 1024;
    j = ips62c31b.a(ips62c31ac.d);
    li = ips62c31b.a(ips62c31ac.d);
    b(string.Empty + DateTime.Now.Ticks);
    s = ips62c31b.a(ips62c31ac.d);
    ll = 0;
    x = ips62c31ac.b;
    y = ips62c31ac.b;
  }

  /// <summary>
  /// When setting.a() is true, a recognized name is read and its value returned as text; otherwise
  /// the value from setting.b() or setting.c() is stored through the matching setter and
  /// ips62c31ac.d is returned. Example: reading CertValidityTime under the defaults gives text
  /// ending in 365. A CertKeyType write can throw from c(int).
  /// </summary>
  protected internal override ips62c31b ay(ips62c31p setting) {
    ips62c31b result;
    if (setting.a(ips62c31b.a("CertValidityTime"))) {
      if (setting.a()) {
        result = ips62c31b.a(ips62c31b.a(ips62c31ac.d) + i());
      }
      else     {
        b(setting.b());
        result = ips62c31ac.d;
      }
    }
    else if (setting.a(ips62c31b.a("CertKeyLength"))) {
      if (setting.a()) {
        result = ips62c31b.a(ips62c31b.a(ips62c31ac.d) + k());
      }
      else     {
        d(setting.b());
        result = ips62c31ac.d;
      }
    }
    else if (setting.a(ips62c31b.a("CSP"))) {
      if (setting.a()) {
        result = ips62c31b.a(d());
      }
      else     {
        a(ips62c31b.a(setting.c()));
        result = ips62c31ac.d;
      }
    }
    else if (setting.a(ips62c31b.a("CertKeyType"))) {
      if (setting.a()) {
        result = ips62c31b.a("" + n());
      }
      else     {
        c(setting.b());
        result = ips62c31ac.d;
      }
    }
    else     {
      result = base.ay(setting);
    }

    return result;
  }

  /// <summary>
  /// Gets a native Unicode store name, prefixes LOCAL_MACHINE\ when lc is 4, writes it to z (which
  /// must already be set), reports it through b, and returns true to ask for more only while ld is
  /// null.
  /// </summary>
  private System.Boolean a(IntPtr storeName, System.UInt32 flags, IntPtr storeInfo, IntPtr reserved, IntPtr argument) {
    System.String name;
    System.Boolean proceed;
    name = System.Runtime.InteropServices.Marshal.PtrToStringUni(storeName);
    if (lc == 4) {
      name = "LOCAL_MACHINE\\" + name;
    }

    z.WriteLine(name);
    b(ips62c31b.a(name));
    proceed = (ld == null);
    return proceed;
  }

  /// <summary>
  /// Forwards the name only when the constructor's owner was an ips62c31bj.
  /// </summary>
  internal virtual void b(ips62c31b name) {
    if (aa != null) {
      aa.a(name);
    }
  }
}
}
