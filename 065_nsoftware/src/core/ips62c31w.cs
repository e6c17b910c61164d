/*
 * Wraps an asynchronous socket with a handshake stage and its own buffering. A connect completes
 * only after the handshake, which runs through a(int), has finished; reads are served from the
 * receive buffer y, and sends are queued in aa while the handshake runs or earlier data is still
 * unsent. Completions of the base connect, receive and send come back through n, o and p into b, c
 * and a(IAsyncResult), each of which runs under the lock kw. The first error is kept in w, is
 * rethrown by the connect and read calls and their end calls, and sets off teardown in h.
 */
namespace nsoftware.core {

using System;
using nsoftware.core.j2cs;

internal partial class ips62c31w : ips62c31x {
  /// <summary>
  /// True during the handshake: c then hands bytes to a(int) instead of i(), and sends are queued.
  /// </summary>
  private bool kq;

  private ips62c31bw ks;

  private ips62c31bd kt;

  private ips62c31s ku;

  private ips62c31be kv;

  private object kw;

  /// <summary>
  /// n, o and p are bound to the completion handlers for connect, receive and send; q, r and s hold
  /// the pending user callbacks, and t, u and v the results handed back.
  /// </summary>
  private System.AsyncCallback n;

  private System.AsyncCallback o;

  private System.AsyncCallback p;

  private System.AsyncCallback q;

  private System.AsyncCallback r;

  private System.AsyncCallback s;

  private ips62c31b8 t;

  private ips62c31b8 u;

  private ips62c31b8 v;

  private System.Exception w;

  private System.Exception x;

  /// <summary>
  /// Receive buffer of km bytes: ac counts all bytes held, and the first ab of them are ready for
  /// the caller.
  /// </summary>
  private byte[] y;

  private byte[] z;

  private byte[] aa;

  private int ab;

  private int ac;

  private int ad;

  private int ae;

  /// <summary>
  /// Bytes delivered by the most recent read; ak returns this count.
  /// </summary>
  private int af;

  /// <summary>
  /// The send queue aa holds unsent bytes from ag up to ah.
  /// </summary>
  private int ag;

  private int ah;

  private int kx;

  private int ky;

  private int kz;

  /// <summary>
  /// Empty buffer used to post a zero-length send, so that the send completion runs again.
  /// </summary>
  private byte[] kl = new byte[0];

  private int km = 20000;

  private ips62c31as kn = new ips62c31as();

  private ips62c31at ko = null;

  private ips62c31at kp = null;

  /// <summary>
  /// kr is 0 when closed, 2 when connected, and 3 when closing while queued data still has to be
  /// sent.
  /// </summary>
  private int kr = 0;

  /// <summary>
  /// True when the last linger option had a positive time; shutdown then waits for the send queue
  /// to drain.
  /// </summary>
  private bool m = true;

  private System.Net.Sockets.SocketShutdown la = System.Net.Sockets.SocketShutdown.Both;

  private bool lb = true;

  public ips62c31w(object parent, ips62c31bw channelSettings, ips62c31bd certificateHandler, object syncRoot)
      : base(parent) {
    ks = channelSettings;
    kt = certificateHandler;
    kw = syncRoot;
    n = new System.AsyncCallback(b);
    o = new System.AsyncCallback(c);
    p = new System.AsyncCallback(a);
  }

  public void b(int bufferSize) {
    km = bufferSize;
  }

  public void a(ips62c31s logger) {
    ku = logger;
  }

  public void a(ips62c31be handler) {
    kv = handler;
  }

  /// <summary>
  /// Rejects the call while kr is not 0. If the base socket is already connected, the handshake
  /// starts at once; otherwise the base connect completes into b.
  /// </summary>
  public override System.IAsyncResult bb(System.Net.EndPoint remoteEndPoint, System.AsyncCallback callback, object state) {
    if (w != null) {
      throw w;
    }
    if (kr != 0) {
      throw new System.Net.Sockets.SocketException(10056);
    }
    q = callback;
    t = new ips62c31b8(state);
    if (base.@as()) {
      k();
    }
    else {
      a("Attempting to connect to server.");
      base.bb(remoteEndPoint, n, state);
    }
    System.IAsyncResult result;
    result = t;
    return result;
  }

  /// <summary>
  /// Keeps only the first error, then tears the connection down.
  /// </summary>
  private void a(System.Exception error) {
    if (w == null) {
      w = error;
    }

    h();
  }

  /// <summary>
  /// Clears the field before invoking it, so the callback fires once and can set a new callback for
  /// its next operation without that one being wiped.
  /// </summary>
  private void a(ref System.AsyncCallback callback, System.IAsyncResult result) {
    System.AsyncCallback pending;
    pending = callback;
    callback = null;
    pending(result);
  }

  /// <summary>
  /// On success the handshake starts; on failure the error is recorded and the connect callback is
  /// told. Errors from that callback escape only when result is null.
  /// </summary>
  private void b(System.IAsyncResult result) {
    lock (kw) {
      try {
        if (w != null) {
          throw w;
        }
        base.ai(result);
        a("Socket connection established.");
        k();
      }
      catch (System.Exception ex) {
        a(ex);
        try {
          a(ref q, t);
        }
        catch (System.Exception inner) {
          if (result == null) {
            throw inner;
          }
        }
      }
    }
  }

  internal void a(bool enabled) {
    lb = enabled;
  }

  /// <summary>
  /// Allocates y and, when lb is true, posts the first receive into it with completion c.
  /// </summary>
  private void k() {
    kq = true;
    a("Starting secure channel handshake.");
    g();
    if (ks.b()) {
      f();
    }

    y = new byte[km];
    if (lb) {
      base.aj(y, 0, km, System.Net.Sockets.SocketFlags.None, o, null);
    }
  }

  /// <summary>
  /// Only one read may be pending, and a second call returns null. Ready bytes are served inline:
  /// with ab 100 and size 40, 40 bytes are copied, ab becomes 60, ac drops by 40 and the rest of y
  /// moves to the front. Otherwise the read is parked: bytes already held are processed at once
  /// through c(null), and an empty buffer posts a base receive after them.
  /// </summary>
  public override System.IAsyncResult aj(byte[] buffer, System.Int32 offset, System.Int32 size, System.Net.Sockets.SocketFlags flags, System.AsyncCallback callback, object state) {
    if (w != null) {
      throw w;
    }
    System.IAsyncResult result;
    if (r != null) {
      result = null;
    }
    else   {
      af = 0;
      if (ab > 0) {
        af = System.Math.Min(ab, size);
        System.Array.Copy(y, 0, buffer, offset, af);
        ab -= af;
        ac -= af;
        if (ac > 0) {
          System.Array.Copy(y, af, y, 0, ac);
        }

        v = new ips62c31b8(state, true, true);
        callback(v);
        result = v;
      }
      else {
        z = buffer;
        ad = offset;
        ae = size;
        r = callback;
        if (ac > 0) {
          v = new ips62c31b8(state, true, true);
          c(null);
        }
        else       {
          v = new ips62c31b8(state);
          base.aj(y, ac, y.Length - ac, flags, o, state);
        }

        result = v;
      }
    }

    return result;
  }

  /// <summary>
  /// Completes at most one pending operation and returns true if it did, so c posts no new receive.
  /// The empty catches are there because a(string) rethrows w after logging.
  /// </summary>
  private bool j() {
    if (q != null) {
      if (w != null) {
        try {
          a(w.ToString());
        }
        catch {
        }
        a(ref q, t);
        return true;
      }

      if (!kq) {
        b();
        if (w != null) {
          try {
            a(w.ToString());
          }
          catch {
          }
        }
        else   {
          t.c = true;
        }
        a(ref q, t);
        return true;
      }
    }
    else if (r != null) {
      if (w != null) {
        a(ref r, v);
        return true;
      }

      if (!kq && af != 0) {
        a(ref r, v);
        return true;
      }
    }

    return false;
  }

  internal void a(byte[] data, System.Int32 offset, System.Int32 count) {
    System.Array.Copy(data, offset, y, ac, count);
    ac += count;
    c(null);
  }

  /// <summary>
  /// Also called with null to process bytes already held. A zero-byte receive means the peer
  /// closed: during the handshake it fails the connect, otherwise it completes the read. The loop
  /// steps while progress is reported, and after the handshake only while a read is pending. If
  /// nothing completed, another receive is posted into the free tail of y.
  /// </summary>
  internal void c(System.IAsyncResult result) {
    System.Int32 received;
    System.Boolean more, done;
    lock (kw) {
      if (q == null && kr == 0) {
        return ;
      }

      try {
        if (w != null) {
          throw w;
        }

        received = 0;
        if (result != null) {
          received = base.ak(result);
          if (received == 0) {
            if (q != null) {
              w = new System.Exception("Other end disconnected during handshake");
              a(ref q, t);
            }
            else     {
              a(ref r, v);
            }

            return ;
          }

          ac += received;
        }

        if (kq) {
          a("Receiving " + received + " bytes of handshake data.");
        }

        more = true;
        while (more) {
          more = kq ? a(received) : i();
          more &= (kq || (r != null));
        }
      }
      catch (System.Exception ex) {
        a(ex);
      }

      try {
        done = j();
        if (done == false && w == null) {
          base.aj(y, ac, y.Length - ac, System.Net.Sockets.SocketFlags.None, o, null);
        }
      }
      catch (System.Exception ex) {
        a(ex);
        try {
          j();
        }
        catch (System.Exception inner) {
          if (result == null) {
            throw inner;
          }
        }
      }
    }
  }

  public override bool @as() {
    System.Boolean connected;
    connected = (kr == 2);
    return connected;
  }

  /// <summary>
  /// Skipped when closed or handshaking. The queue is sent at once from ag: with ag 0, ah 500 and
  /// 300 bytes sent, ag becomes 300 and an empty send is posted to return here. A full flush resets
  /// the queue, completes the send callback and finishes a pending close. A socket error with code
  /// 10035 is not recorded.
  /// </summary>
  private void a(System.IAsyncResult result) {
    System.Int32 pending, sent;
    lock (kw) {
      if (kr == 0) {
        return ;
      }

      if (kq) {
        return ;
      }

      if (result != null) {
        try {
          base.an(result);
        }
        catch (System.Exception ex) {
          x = ex;
        }
      }

      try {
        pending = (ah - ag);
        sent = base.al(aa, ag, pending, System.Net.Sockets.SocketFlags.None);
        if (sent == pending) {
          ag = ah = 0;
          if (s != null) {
            u.c = true;
            a(ref s, u);
          }

          if (kr == 3) {
            h();
          }

          return ;
        }

        ag += sent;
      }
      catch (System.Exception ex) {
        if (!(ex is System.Net.Sockets.SocketException) || ((System.Net.Sockets.SocketException)ex).ErrorCode != 10035) {
          a(ex);
          if (result == null) {
            throw ex;
          }
        }
      }

      if (w != null || x != null) {
        if (s != null) {
          u.c = true;
          try {
            a(ref s, u);
          }
          catch (System.Exception ex) {
            a(ex);
            if (result == null) {
              throw ex;
            }
          }

          return ;
        }
      }

      try {
        base.am(kl, 0, 0, System.Net.Sockets.SocketFlags.None, p, null);
      }
      catch (System.Exception ex) {
        a(ex);
        try {
          a((System.IAsyncResult)null);
        }
        catch (System.Exception inner) {
          if (result == null) {
            throw inner;
          }
        }
      }
    }
  }

  /// <summary>
  /// Queued bytes go into a new, larger array and u is returned at once; each queued call replaces
  /// s and u, so only the latest callback is held.
  /// </summary>
  public override System.IAsyncResult am(byte[] buffer, System.Int32 offset, System.Int32 size, System.Net.Sockets.SocketFlags flags, System.AsyncCallback callback, object state) {
    System.IAsyncResult result;
    lock (kw) {
      if (ag < ah || kq) {
        byte[] queued = new byte[ah + size];
        if (ah > 0) {
          System.Array.Copy(aa, 0, queued, 0, ah);
        }
        System.Array.Copy(buffer, offset, queued, ah, size);
        aa = queued;
        ah += size;
        s = callback;
        u = new ips62c31b8(state);
        return u;
      }

      result = base.am(buffer, offset, size, flags, callback, state);
    }

    return result;
  }

  /// <summary>
  /// Records whether lingering is on before the option is passed through.
  /// </summary>
  public override void ax(System.Net.Sockets.SocketOptionLevel level, System.Net.Sockets.SocketOptionName name, object value) {
    if (value is System.Net.Sockets.LingerOption) {
      m = (((System.Net.Sockets.LingerOption)value).LingerTime > 0);
    }
    base.ax(level, name, value);
  }

  /// <summary>
  /// Ending the connect is what moves kr to 2.
  /// </summary>
  public override void ai(System.IAsyncResult result) {
    if (w != null) {
      throw w;
    }

    kr = 2;
  }

  public override System.Int32 ak(System.IAsyncResult result) {
    if (w != null) {
      throw w;
    }
    System.Int32 count;
    count = af;
    return count;
  }

  public override void an(System.IAsyncResult result) {
    base.an(result);
    if (x != null) {
      throw x;
    }
  }

  /// <summary>
  /// Each step runs even if an earlier one failed. A failure is kept only when no error was
  /// recorded before, and it is wrapped in ips62c31g unless it already is one. kp and ko are
  /// released last.
  /// </summary>
  private void h() {
    kr = 0;
    try {
      a();
    }
    catch (ips62c31g ex) {
      if (w == null) {
        w = ex;
      }
    }
    catch (System.Exception ex) {
      if (w == null) {
        w = new ips62c31g(ex);
      }
    }

    try {
      base.ao(la);
    }
    catch (System.Exception ex) {
      if (w == null) {
        w = new ips62c31g(ex);
      }
    }

    try {
      base.ap();
    }
    catch (System.Exception ex) {
      if (w == null) {
        w = new ips62c31g(ex);
      }
    }

    d();
    l();
  }

  /// <summary>
  /// Sets w so that later calls fail. With lingering on and data still unsent, the close waits in
  /// state 3 for the flush; otherwise teardown runs now.
  /// </summary>
  public override void ao(System.Net.Sockets.SocketShutdown how) {
    lock (kw) {
      if (kr == 0 || kr == 3) {
        return ;
      }

      if (w == null) {
        w = new System.SystemException("Socket is closed");
      }

      la = how;
      if (m && ah > ag) {
        kr = 3;
      }
      else   {
        h();
      }
    }
  }

  public override void ap() {
    ao(System.Net.Sockets.SocketShutdown.Both);
  }

  /// <summary>
  /// Logs through ku if one is set, then rethrows any stored error, so every log call also checks
  /// for errors.
  /// </summary>
  private void a(System.String message) {
    if (ku != null) {
      ku.a1(ips62c31b.a(message));
    }
    if (w != null) {
      throw w;
    }

  }

  private void a(byte[] data, System.String text1, System.String text2, System.String text3, System.Boolean[] flags) {
    if (ku != null) {
      ku.a2(data, ips62c31b.a(text1), ips62c31b.a(text2), ips62c31b.a(text3), flags);
    }
    if (w != null) {
      throw w;
    }

  }

  /// <summary>
  /// Copies length native bytes into a managed array and sends them synchronously, returning the
  /// count that the base send reports.
  /// </summary>
  private unsafe int a(byte* source, System.Int32 length) {
    byte[] buffer;
    buffer = new byte[length];
    fixed (byte* target =&buffer[0]) {
      ips62c31bx.RtlMoveMemory(target, source, length);
    }
    {
      System.Int32 sent;
      sent = base.al(buffer, 0, length, System.Net.Sockets.SocketFlags.None);
      return sent;
    }
  }

  internal void l() {
    if (ko != null) {
      ips62c31as.b(ko);
      ko = null;
    }
  }

  private void e() {
    d();
    kp = new ips62c31at();
  }

  private void d() {
    if (kp != null) {
      ips62c31as.a(kp);
      kp = null;
    }
  }
}
}
