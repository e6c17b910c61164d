/*
 * Declares data-only structs and two interfaces with no method bodies, used as shapes for
 * unmanaged memory and callbacks. Several structs nest others by value, so SessionState carries
 * NativeHandle, OwnedBytes, BufferPair and ByteSpan inline, while PinnedBytes, EntryRecord and the
 * table entries are reached only through raw pointers.
 */
#pragma warning disable 169
namespace nsoftware.core {
internal struct TaggedPointerList {
  internal uint tag;
  internal PointerList list;
}
/// <summary>
/// An implementer must supply all six members, since none has a default body here.
/// </summary>
internal interface IDataHandler {
  void Signal(int code, j2cs.ips62c31b value);
  void Notify(j2cs.ips62c31b source, int code, j2cs.ips62c31b value);
  void Write(byte[] data, bool last);
  void Begin(int code, j2cs.ips62c31b value);
  void End(int code, j2cs.ips62c31b value);
  void Reset();
}
/// <summary>
/// Only count and capacity travel with the pointer; nothing in this struct ties them to the
/// allocation behind entries, so callers must keep them in step.
/// </summary>
internal struct BufferTable {
  internal uint count;
  internal uint capacity;
  internal unsafe BufferEntry* entries;
}
/// <summary>
/// Holding managed arrays makes this a managed type, so unsafe code cannot take a pointer to it,
/// unlike the pointer-only structs beside it.
/// </summary>
internal struct ByteArrayGroup {
  internal uint kind;
  internal byte[] item1;
  internal byte[] item2;
  internal byte[] item3;
  internal byte[] item4;
  internal byte[] item5;
  internal byte[] item6;
  internal byte[] item7;
}
internal struct SizedBuffer {
  internal int type;
  internal int size;
  internal unsafe void* data;
}
internal struct IndexedPointerList {
  internal int index;
  internal TaggedPointerList entry;
}
internal struct IntegerRecord {
  internal int first;
  internal int second;
  internal int third;
  internal int fourth;
  internal int fifth;
}
internal struct BufferPair {
  internal OwnedBytes source;
  internal ByteSpan target;
}
internal struct PinnedBytes {
  private unsafe byte* data;
  private bool owned;
  private NativeHandle handle;
}
internal struct PackedHeader {
  internal uint word1;
  internal ushort short1;
  internal uint word2;
  internal ushort short2;
  internal uint word3;
  internal ushort short3;
  internal uint word4;
}
internal struct EntryTable {
  internal int id;
  internal IntPair range;
  internal int count;
  internal unsafe EntryRecord** entries;
  internal unsafe void* context;
}
internal struct EntryRecord {
  internal int id;
  internal unsafe MemoryBlock* block;
  internal IntPair range;
  internal unsafe void* context;
}
/// <summary>
/// Assigning a SessionState copies the embedded handles, spans and counters by value, but the
/// memory behind their pointers and behind pinned stays shared between the copies.
/// </summary>
internal struct SessionState {
  internal uint flags;
  internal NativeHandle firstHandle;
  internal OwnedBytes buffer;
  internal NativeHandle secondHandle;
  internal UIntPair firstCounter;
  internal UIntPair secondCounter;
  internal NativeHandle thirdHandle;
  internal BufferPair buffers;
  internal ByteSpan input;
  internal ByteSpan output;
  internal uint status;
  internal unsafe PinnedBytes* pinned;
}
}
