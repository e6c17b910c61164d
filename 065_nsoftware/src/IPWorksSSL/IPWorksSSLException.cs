/*
 * Wraps component errors in a SystemException that also carries an integer Code, which starts at
 * -1. When built from an ips62c31g or ips62c23aw, the constructors copy that object's dt or cv
 * into Code, and the two-argument form also replaces it with its InnerException in the exception
 * chain. GetObjectData writes Code under the key "code" and the protected constructor reads it
 * back, so Code survives serialization. IPWorksSSLImapsException adds only constructors that pass
 * through to this class.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using nsoftware.core.j2cs;

namespace nsoftware.IPWorksSSL {
  [Serializable]
  public class IPWorksSSLException : SystemException {

    /// <summary>
    /// Stays -1 unless the exception was built from one of the two wrapper types.
    /// </summary>
    private int code = -1;

    protected IPWorksSSLException(SerializationInfo si, StreamingContext sc) : base(si, sc) {
      // This key must match the one GetObjectData writes, or GetInt32 throws during
      // deserialization.
      code = si.GetInt32("code");
    }
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
      info.AddValue("code", code);
    }

    public IPWorksSSLException() {}
    public IPWorksSSLException(String msg) : base(msg) {}
    public IPWorksSSLException(String msg, Exception e) : 
       base(msg, e is nsoftware.core.ips62c31g || e is nsoftware.core.ips62c23aw ? e.InnerException: e) {
      if (e is nsoftware.core.ips62c31g){
        this.code = ((nsoftware.core.ips62c31g)e).dt;
      }
      else if (e is nsoftware.core.ips62c23aw){
        this.code = ((nsoftware.core.ips62c23aw)e).cv;
      }
    }

    /// <summary>
    /// Uses the text of e.bf() as the message and e.a() as the inner exception.
    /// </summary>
    internal IPWorksSSLException(nsoftware.core.ips62c31g e):base(JavaString.ToText(e.bf()), e.a()) {
      code = e.dt;
    }

    internal IPWorksSSLException(nsoftware.core.ips62c23aw e):base(JavaString.ToText(e.be()), e.a()) {
      code = e.cv;
    }


    public int Code {
      get {
        int ret_ = (int)code;
        return ret_;
      }
    }
  }

  [Serializable]
  public class IPWorksSSLImapsException : IPWorksSSLException {
    public IPWorksSSLImapsException() {}
    public IPWorksSSLImapsException(String msg) : base(msg) {}
    public IPWorksSSLImapsException(String msg, Exception e) : base(msg, e) {}
    protected IPWorksSSLImapsException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
    }

    /// <summary>
    /// Only ips62c31g has a direct overload here, which is what the Imaps wrappers pass.
    /// </summary>
    internal IPWorksSSLImapsException(nsoftware.core.ips62c31g e):base(e) {}
  }
}
