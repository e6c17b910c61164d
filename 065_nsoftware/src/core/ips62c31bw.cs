/*
 * Extends IStateHolder with paired getters and setters and three status checks, so an implementer
 * also supplies state, owner and id access.
 */
#pragma warning disable 169
namespace nsoftware.core {
internal interface IBufferState : IStateHolder {
  void SetSource(j2cs.ips62c31b value);
  j2cs.ips62c31b GetSource();
  void SetData(byte[] array);
  byte[] GetData();
  void SetTarget(j2cs.ips62c31b value);
  j2cs.ips62c31b GetTarget();
  void SetMode(int value);
  int GetMode();
  void SetLength(int value);
  int GetLength();
  void SetOffset(int value);
  int GetOffset();
  bool IsReady();
  bool IsOpen();
  bool IsClosed();
  unsafe void** GetHandles();
}

}
