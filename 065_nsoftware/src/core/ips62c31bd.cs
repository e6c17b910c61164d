/*
 * Declares handle and block records plus small accessor interfaces; the using brings in IntPtr.
 * The pointer structs form a chain: TableDirectory points to EntryTable arrays, whose EntryRecord
 * entries point to a MemoryBlock, which in turn points to its SessionState.
 */
using System;
#pragma warning disable 169
namespace nsoftware.core {
internal interface IValueSource {
  j2cs.ips62c31b GetValue();
}
internal struct TableDirectory {
  internal int id;
  internal IntPair range;
  internal int count;
  internal unsafe EntryTable** tables;
}
internal interface IStateHolder {
  void SetState(object state);
  object GetState();
  j2cs.ips62c31b GetOwner();
  int GetId();
}
internal interface IValueReceiver {
  void Receive(j2cs.ips62c31b value);
}
internal struct NativeHandle {
  internal int size;
  internal IntPtr pointer;
}
internal struct MemoryBlock {
  internal int id;
  internal unsafe byte* data;
  internal uint length;
  internal unsafe SessionState* session;
  internal unsafe void* context;
}
}
