/*
 * Declares internal callback and accessor interfaces that let core code talk to other objects
 * without knowing their types: sources supply text or a length, receivers accept text or a status,
 * handlers take text or data with extra strings and flags, and sinks raise numbered events, errors
 * and info. IStoreItem extends ITaggedItem, so every store item also carries a tag, an id and a
 * kind.
 */
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.core
{
  internal interface ITextSource
  {
    JavaString GetText();
  }

  internal interface IStoreItem : ITaggedItem
  {
    void SetName(JavaString name);

    JavaString GetName();

    void SetData(byte[] data);

    byte[] GetData();

    void SetPassword(JavaString password);

    JavaString GetPassword();

    void SetStoreType(int storeType);

    int GetStoreType();

    void SetFlags(int flags);

    int GetFlags();

    void SetKeySpec(int keySpec);

    int GetKeySpec();

    bool IsLoaded();

    bool HasPrivateKey();

    bool IsValid();

    /// <summary>
    /// Returns a pointer to a pointer, so callers need an unsafe context.
    /// </summary>
    unsafe void** GetHandle();
  }

  internal interface ITaggedItem
  {
    void SetTag(object tag);

    object GetTag();

    JavaString GetId();

    int GetKind();
  }

  internal interface IDataHandler
  {
    void OnText(JavaString text);

    void OnData(byte[] data, JavaString first, JavaString second, JavaString third, bool[] flags);
  }

  internal interface IEventSink
  {
    void Fire(int code, JavaString text);

    void Fire(JavaString name, int code, JavaString text);

    void Fire(byte[] data, bool last);

    void FireError(int code, JavaString text);

    void FireInfo(int code, JavaString text);

    void Reset();
  }

  internal interface ITransferEvents
  {
    void Notify(JavaString name, int code, JavaString text);

    void Start();

    void Notify(int code, JavaString text);

    void Notify(JavaString text);

    void NotifyError(int code, JavaString text);

    void End();

    void Progress(long count);
  }

  internal interface ITextReceiver
  {
    void Receive(JavaString text);
  }

  internal interface ILengthSource
  {
    long GetLength();
  }

  internal interface IStatusReceiver
  {
    void SetStatus(int status);
  }
}

namespace nsoftware.core.j2cs
{
  internal interface IChainVerifier
  {
    /// <summary>
    /// The chain is passed by value as a copy, but its pointer fields still reference the same
    /// native memory.
    /// </summary>
    bool Verify(SimpleChain chain, JavaString name);
  }
} // End of NAMESPACE nsoftware.core.j2cs
