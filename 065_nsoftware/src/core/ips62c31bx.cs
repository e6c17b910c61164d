using System;
using nsoftware.core.j2cs;

namespace nsoftware.core {
    /// <summary>
    /// Memory copy between native buffers (done in managed code, so it also runs where kernel32
    /// does not exist).
    /// </summary>
    internal class ips62c31bx {
        internal static unsafe int RtlMoveMemory(byte* destination, byte* source, int length) {
            Buffer.MemoryCopy(source, destination, length, length);
            return 0;
        }
    }
}
