using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

using nsoftware.core.j2cs;

namespace nsoftware.IPWorksSSL {
/// <summary>
///   <para>The ImapsConnectionStatusEventArgs type contains information for events on control connection
/// status changes.</para>
/// </summary>
public class ImapsConnectionStatusEventArgs : EventArgs {
  internal String _ConnectionEvent;
  /// <summary>
  ///   <para>Describes the type of connection status event that occurred.</para>
  /// </summary>
/// <remarks> 
/// <para>Describes the type of connection status event that occurred.</para> 
/// </remarks>
  public String ConnectionEvent{
    get {
      String ret = _ConnectionEvent;
      return ret;
    }
  }
  internal int _StatusCode;
  /// <summary>
  ///   <para>Contains the connection <see href='asc://xml/library/kitlangref.xml#statuscode'>status code</see>.</para>
  /// </summary>
/// <remarks> 
/// <para>Contains the connection <see href='asc://xml/library/kitlangref.xml#statuscode'>status code</see>.</para> 
/// </remarks>
  public int StatusCode{
    get {
      int ret = _StatusCode;
      return ret;
    }
  }
  internal String _Description;
  /// <summary>
  ///   <para>Contains the <see href='asc://xml/library/kitlangref.xml#statuscodedescription'>description</see> corresponding to StatusCode.</para>
  /// </summary>
/// <remarks> 
/// <para>Contains the <see href='asc://xml/library/kitlangref.xml#statuscodedescription'>description</see> corresponding to StatusCode.</para> 
/// </remarks>
  public String Description{
    get {
      String ret = _Description;
      return ret;
    }
  }
}

/// <summary>
///   <para>Reports during a command's execution.</para>
/// </summary>
public class ImapsEndTransferEventArgs : EventArgs {
}

/// <summary>
///   <para>This event is fired when information about an error is available.</para>
/// </summary>
public class ImapsErrorEventArgs : EventArgs {
  internal int _ErrorCode;
  /// <summary>
  ///   <para>The <see href='asc://xml/library/ecref.xml#errorcode'>error code</see>.</para>
  /// </summary>
/// <remarks> 
/// <para>The <see href='asc://xml/library/ecref.xml#errorcode'>error code</see>.</para> 
/// </remarks>
  public int ErrorCode{
    get {
      int ret = _ErrorCode;
      return ret;
    }
  }
  internal String _Description;
  /// <summary>
  ///   <para>A description of the error.</para>
  /// </summary>
/// <remarks> 
/// <para>A description of the error.</para> 
/// </remarks>
  public String Description{
    get {
      String ret = _Description;
      return ret;
    }
  }
}

/// <summary>
///   <para>Fired for each ACL set on a given mailbox.</para>
/// </summary>
public class ImapsMailboxACLEventArgs : EventArgs {
  internal String _Mailbox;
  /// <summary>
  ///   <para>The mailbox for this ACL entry.</para>
  /// </summary>
/// <remarks> 
/// <para>The mailbox for this ACL entry.</para> 
/// </remarks>
  public String Mailbox{
    get {
      String ret = _Mailbox;
      return ret;
    }
  }
  internal String _User;
  /// <summary>
  ///   <para>A user that has access to this mailbox.</para>
  /// </summary>
/// <remarks> 
/// <para>A user that has access to this mailbox.</para> 
/// </remarks>
  public String User{
    get {
      String ret = _User;
      return ret;
    }
  }
  internal String _Rights;
  /// <summary>
  ///   <para>The rights the user has for the mailbox.</para>
  /// </summary>
/// <remarks> 
/// <para>The rights the user has for the mailbox.</para> 
/// </remarks>
  public String Rights{
    get {
      String ret = _Rights;
      return ret;
    }
  }
}

/// <summary>
///   <para>Fired for each mailbox read when calling ListMailboxes.</para>
/// </summary>
public class ImapsMailboxListEventArgs : EventArgs {
  internal String _Mailbox;
  /// <summary>
  ///   <para>A Mailbox belonging to the list of mailboxes.</para>
  /// </summary>
/// <remarks> 
/// <para>A Mailbox belonging to the list of mailboxes.</para> 
/// </remarks>
  public String Mailbox{
    get {
      String ret = _Mailbox;
      return ret;
    }
  }
  internal String _Separator;
  /// <summary>
  ///   <para>The separator used for the paths.</para>
  /// </summary>
/// <remarks> 
/// <para>The separator used for the paths.</para> 
/// </remarks>
  public String Separator{
    get {
      String ret = _Separator;
      return ret;
    }
  }
  internal String _Flags;
  /// <summary>
  ///   <para>Flags associated with the mailbox.</para>
  /// </summary>
/// <remarks> 
/// <para>Flags associated with the mailbox.</para> 
/// </remarks>
  public String Flags{
    get {
      String ret = _Flags;
      return ret;
    }
  }
}

/// <summary>
///   <para>Fired when retrieving the list of messages from a mailbox.</para>
/// </summary>
public class ImapsMessageInfoEventArgs : EventArgs {
  internal String _MessageId;
  /// <summary>
  ///   <para>The unique message ID number.</para>
  /// </summary>
/// <remarks> 
/// <para>The unique message ID number.</para> 
/// </remarks>
  public String MessageId{
    get {
      String ret = _MessageId;
      return ret;
    }
  }
  internal String _Subject;
  /// <summary>
  ///   <para>The subject of this message.</para>
  /// </summary>
/// <remarks> 
/// <para>The subject of this message.</para> 
/// </remarks>
  public String Subject{
    get {
      String ret = _Subject;
      return ret;
    }
  }
  internal String _MessageDate;
  /// <summary>
  ///   <para>The reported date for this message.</para>
  /// </summary>
/// <remarks> 
/// <para>The reported date for this message.</para> 
/// </remarks>
  public String MessageDate{
    get {
      String ret = _MessageDate;
      return ret;
    }
  }
  internal String _From;
  /// <summary>
  ///   <para>The sender for this message.</para>
  /// </summary>
/// <remarks> 
/// <para>The sender for this message.</para> 
/// </remarks>
  public String From{
    get {
      String ret = _From;
      return ret;
    }
  }
  internal String _Flags;
  /// <summary>
  ///   <para>Flags associated with this message.</para>
  /// </summary>
/// <remarks> 
/// <para>Flags associated with this message.</para> 
/// </remarks>
  public String Flags{
    get {
      String ret = _Flags;
      return ret;
    }
  }
  internal int _Size;
  /// <summary>
  ///   <para>The size of the message in bytes, as reported by the server.</para>
  /// </summary>
/// <remarks> 
/// <para>The size of the message in bytes, as reported by the server.</para> 
/// </remarks>
  public int Size{
    get {
      int ret = _Size;
      return ret;
    }
  }
}

/// <summary>
///   <para>Sent when reading a MIME message containing multiple parts.</para>
/// </summary>
public class ImapsMessagePartEventArgs : EventArgs {
  internal String _PartId;
  /// <summary>
  ///   <para>The MIME part identifier (e.g. 1.1 for a new part).</para>
  /// </summary>
/// <remarks> 
/// <para>The MIME part identifier (e.g. 1.1 for a new part).</para> 
/// </remarks>
  public String PartId{
    get {
      String ret = _PartId;
      return ret;
    }
  }
  internal int _Size;
  /// <summary>
  ///   <para>The size of this MIME part.</para>
  /// </summary>
/// <remarks> 
/// <para>The size of this MIME part.</para> 
/// </remarks>
  public int Size{
    get {
      int ret = _Size;
      return ret;
    }
  }
  internal String _ContentType;
  /// <summary>
  ///   <para>The MIME content type (given as type/subtype).</para>
  /// </summary>
/// <remarks> 
/// <para>The MIME content type (given as type/subtype).</para> 
/// </remarks>
  public String ContentType{
    get {
      String ret = _ContentType;
      return ret;
    }
  }
  internal String _Filename;
  /// <summary>
  ///   <para>The name of the file.</para>
  /// </summary>
/// <remarks> 
/// <para>The name of the file.</para> 
/// </remarks>
  public String Filename{
    get {
      String ret = _Filename;
      return ret;
    }
  }
  internal String _ContentEncoding;
  /// <summary>
  ///   <para>The MIME content encoding.</para>
  /// </summary>
/// <remarks> 
/// <para>The MIME content encoding.</para> 
/// </remarks>
  public String ContentEncoding{
    get {
      String ret = _ContentEncoding;
      return ret;
    }
  }
  internal String _Parameters;
  /// <summary>
  ///   <para>Additional parameters to the part.</para>
  /// </summary>
/// <remarks> 
/// <para>Additional parameters to the part.</para> 
/// </remarks>
  public String Parameters{
    get {
      String ret = _Parameters;
      return ret;
    }
  }
  internal String _MultipartMode;
  /// <summary>
  ///   <para>Contains crucial MIME headers.</para>
  /// </summary>
/// <remarks> 
/// <para>Contains crucial MIME headers.</para> 
/// </remarks>
  public String MultipartMode{
    get {
      String ret = _MultipartMode;
      return ret;
    }
  }
}

/// <summary>
///   <para>Reports the protocol data in the order as it is sent and received.</para>
/// </summary>
public class ImapsPITrailEventArgs : EventArgs {
  internal int _Direction;
  /// <summary>
  ///   <para>The direction of the data.</para>
  /// </summary>
/// <remarks> 
/// <para>The direction of the data.</para> 
/// </remarks>
  public int Direction{
    get {
      int ret = _Direction;
      return ret;
    }
  }
  internal String _Message;
  /// <summary>
  ///   <para>The string that was sent or received.</para>
  /// </summary>
/// <remarks> 
/// <para>The string that was sent or received.</para> 
/// </remarks>
  public String Message{
    get {
      String ret = _Message;
      return ret;
    }
  }
}

/// <summary>
///   <para>Fired after the handshake has completed.</para>
/// </summary>
public class ImapsSSLServerAuthenticationEventArgs : EventArgs {

  internal byte[] _CertEncodedB;
  /// <summary>
  ///   <para>The Base64 encoded certificate (PEM/.CER format).</para>
  /// </summary>
/// <remarks> 
/// <para>The Base64 encoded certificate (PEM/.CER format).</para> 
/// </remarks>
  public byte[] CertEncodedB{
    get {
      byte[] ret = (byte[])_CertEncodedB;
      return ret;
    }
  }
  /// <summary>
  /// Decodes CertEncodedB to text through ByteTextConverter each time it is read.
  /// </summary>
  public String CertEncoded{
    get {
      String ret = (String)ByteTextConverter.ToText(CertEncodedB);
      return ret;
    }
  }
  internal String _CertSubject;
  /// <summary>
  ///   <para>The full information about the Subject of a certificate.</para>
  /// </summary>
/// <remarks> 
/// <para>The full information about the Subject of a certificate.</para> 
/// </remarks>
  public String CertSubject{
    get {
      String ret = _CertSubject;
      return ret;
    }
  }
  internal String _CertIssuer;
  /// <summary>
  ///   <para>The full information about the Issuer of a certificate.</para>
  /// </summary>
/// <remarks> 
/// <para>The full information about the Issuer of a certificate.</para> 
/// </remarks>
  public String CertIssuer{
    get {
      String ret = _CertIssuer;
      return ret;
    }
  }
  internal String _Status;
  /// <summary>
  ///   <para>The status of the certificate.</para>
  /// </summary>
/// <remarks> 
/// <para>The status of the certificate.</para> 
/// </remarks>
  public String Status{
    get {
      String ret = _Status;
      return ret;
    }
  }
  internal bool _Accept;
  /// <summary>
  ///   <para>Set this parameter to <i>false</i> if the certificate is not to be accepted.</para>
  /// </summary>
/// <remarks> 
/// <para>Set this parameter to <i>false</i> if the certificate is not to be accepted.</para> 
/// </remarks>
  public bool Accept{
    get {
      bool ret = (bool)_Accept;
      return ret;
    }
    // Whatever the handler leaves here after the event is the accept or reject decision for the
    // server certificate.
    set {
      _Accept = (bool)value;
    }
  }
}

/// <summary>
///   <para>Shows the progress of the secure connection.</para>
/// </summary>
public class ImapsSSLStatusEventArgs : EventArgs {
  internal String _Message;
  /// <summary>
  ///   <para>A message describing the current state of the connection.</para>
  /// </summary>
/// <remarks> 
/// <para>A message describing the current state of the connection.</para> 
/// </remarks>
  public String Message{
    get {
      String ret = _Message;
      return ret;
    }
  }
}

/// <summary>
///   <para>Reports during a command's execution.</para>
/// </summary>
public class ImapsStartTransferEventArgs : EventArgs {
}

/// <summary>
///   <para>Reports during a command's execution.</para>
/// </summary>
public class ImapsTransferEventArgs : EventArgs {
  internal long _BytesTransferred;
  /// <summary>
  ///   <para>Tells how much data has been transferred.</para>
  /// </summary>
/// <remarks> 
/// <para>Tells how much data has been transferred.</para> 
/// </remarks>
  public long BytesTransferred{
    get {
      long ret = _BytesTransferred;
      return ret;
    }
  }
  internal String _Text;
  /// <summary>
  ///   <para>Can contain any element defined in <see href="https://tools.ietf.org/html/rfc3501#section-7.1">7.1.</see>.</para>
  /// </summary>
/// <remarks> 
/// <para>Can contain any element defined in <see href="https://tools.ietf.org/html/rfc3501#section-7.1">7.1.</see>.</para> 
/// </remarks>
  public String Text{
    get {
      String ret = _Text;
      return ret;
    }
  }
}
} //end namespace
