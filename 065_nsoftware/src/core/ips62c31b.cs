/*
 * Declares more interop shapes: buffers sized by length and capacity, an int pair, a pointer list,
 * a 512-byte descriptor and two callback interfaces. IEventSink inherits IPacketHandler, so an
 * implementer must provide its Begin and Process as well as the ten members declared here.
 */
#pragma warning disable 169
namespace nsoftware.core {
internal struct DataBlock {
  internal int type;
  internal uint offset;
  internal uint length;
  internal uint capacity;
  internal unsafe void* data;
}
internal struct CharBuffer {
  internal int type;
  internal uint length;
  internal uint capacity;
  internal unsafe char* chars;
}
internal struct IntPair {
  internal int first;
  internal int second;
}
internal interface IEventSink : IPacketHandler {
  void Notify(j2cs.ips62c31b value, int code, j2cs.ips62c31b dispatcher);
  void Reset();
  void Signal(int code, j2cs.ips62c31b manager);
  /// <summary>
  /// The three Dispatch overloads differ in parameter count and order, so a call selects one by
  /// taking three, six or seven arguments.
  /// </summary>
  void Dispatch(j2cs.ips62c31b dispatcher, j2cs.ips62c31b manager, j2cs.ips62c31b value);
  void Forward(j2cs.ips62c31b target, j2cs.ips62c31b manager, j2cs.ips62c31b value);
  void Dispatch(j2cs.ips62c31b dispatcher, j2cs.ips62c31b manager, j2cs.ips62c31b value, j2cs.ips62c31b first, j2cs.ips62c31b second, int code);
  void Dispatch(j2cs.ips62c31b dispatcher, int code, j2cs.ips62c31b manager, j2cs.ips62c31b eventValue, j2cs.ips62c31b queue, j2cs.ips62c31b port, j2cs.ips62c31b length);
  void Complete(int code, j2cs.ips62c31b manager);
  void Close();
  /// <summary>
  /// The data address arrives as a long rather than a pointer, so implementers convert it back
  /// themselves.
  /// </summary>
  void Attach(long dataPtr, j2cs.ips62c31b manager);
}
internal struct UIntPair {
  private uint low;
  private uint high;
}
internal struct PointerList {
  internal uint count;
  internal unsafe void** items;
}
internal interface ICodeHandler {
  void Handle(int code);
}
/// <summary>
/// Fixed at 512 bytes; default packing keeps the pointer fields naturally aligned, matching the
/// native offsets on both 32-bit and 64-bit.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 512)]
internal struct NativeDescriptor {
  /// <summary>
  /// These fields fill only the start of the struct; the remainder of the 512 bytes is padding set
  /// by the Size value in the layout attribute.
  /// </summary>
  internal unsafe char* name;
  internal unsafe char* value;
  internal uint flags;
  internal uint type;
  internal uint length;
  internal unsafe void* data;
  internal uint reserved;
}
}
