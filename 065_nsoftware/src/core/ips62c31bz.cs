/*
 * Declares the block table, byte ownership and span records, the packet handler that IEventSink
 * builds on, and BufferEntry, whose array BufferTable points to.
 */
#pragma warning disable 169
namespace nsoftware.core {
internal struct BlockTable {
  internal uint flags;
  internal uint magic;
  internal unsafe MemoryBlock** credentialsQueue;
  internal unsafe void* backup;
  internal uint length;
  internal unsafe void** state;
  internal uint stateAllocated;
  internal unsafe uint* stateDimensions;
  internal int stateDimensionCount;
  internal int groupSize;
  internal int borderSize;
  internal uint width;
  internal uint height;
  internal uint verticalPitch;
}
/// <summary>
/// Pairs raw bytes with a NativeHandle; BufferPair and SessionState embed it by value.
/// </summary>
internal struct OwnedBytes {
  internal unsafe byte* data;
  internal NativeHandle handle;
}
internal struct ByteSpan {
  internal int offset;
  internal unsafe byte* data;
  internal int length;
}
internal interface IPacketHandler {
  void Begin(j2cs.ips62c31b value);
  /// <summary>
  /// Because arrays are passed as references, an implementer can write into flags and the caller
  /// sees those values.
  /// </summary>
  void Process(byte[] data, j2cs.ips62c31b first, j2cs.ips62c31b second, j2cs.ips62c31b third, bool[] flags);
}
internal interface IPositionSource {
  long GetPosition();
}
internal struct BufferEntry {
  internal int id;
  internal uint length;
  internal unsafe byte* data;
}
}
