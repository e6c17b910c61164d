using nsoftware.core.j2cs;

namespace nsoftware.core {

  /// <summary>
  /// Growable byte buffer with search and replace helpers.
  /// </summary>
  class ByteBuffer
  {
    /// <summary>
    /// The buffer where data is stored.
    /// </summary>
    private byte[] buffer = new byte[256];

    /// <summary>
    /// The number of valid bytes in the buffer.
    /// </summary>
	private int count = 0;

    /// <summary>
    /// Whether a garbage collection is forced after the buffer grows.
    /// </summary>
    private bool collectOnGrow = false;  // false by default

    /// <summary>
    /// Clears the content but keeps only a 256-byte array, so an array taken in by Wrap or grown by
    /// appends is dropped here.
    /// </summary>
    internal void Reset() {
      count = 0;
      if (buffer.Length != 256) buffer = new byte[256];
    }

    /// <summary>
    /// Uses the given array as the buffer, holding the given number of valid bytes.
    /// </summary>
    internal ByteBuffer Wrap(byte[] data, int length) {
      // The array is kept by reference, not copied, so later writes through this buffer change the
      // caller's array and the reverse.
      buffer = data;
      count = length;
      return this;
    }

    /// <summary>
    /// Uses the given array as the buffer. The whole length of the array is used.
    /// </summary>
    internal ByteBuffer Wrap(byte[] data) {
      return Wrap(data, data.Length);
    }

    /// <summary>
    /// When nothing is held yet the caller's array is taken over without copying; otherwise its
    /// bytes are copied onto the end.
    /// </summary>
    internal ByteBuffer WrapOrAppend(byte[] data) {
      return count == 0 ? Wrap(data) : Append(data);
    }

    /// <summary>
    /// Appends the given array to the end.
    /// </summary>
    internal ByteBuffer Append(byte[] data) {
      return Append(data, 0, data.Length);
    }

    /// <summary>
    /// Appends the bytes from start (inclusive) to end (exclusive) to the buffer.
    /// </summary>
    internal ByteBuffer Append(byte[] data, int start, int end) {
      // A null array appends nothing; start and end are not checked against the array.
      if (data != null)
      {
        int length = end - start;
        EnsureCapacity(length);
        j2cs.ips62c31l.a(data, start/*srcOffset*/, buffer, count/*destOffset*/, length/*length*/);
        count += length;
      }
      return this;
    }

    /// <summary>
    /// Deletes a part of the current buffer. 
    /// Start index is inclusive.
    /// End index is exclusive.
    /// </summary>
    internal ByteBuffer Remove(int start, int end) {
      // A range that is empty, reversed or outside the valid bytes is ignored. Example: count 10,
      // Remove(2,5) moves bytes 5..9 down to 2 and leaves count 7.
      if (start >= 0 && start < end && end <= count) {
        j2cs.ips62c31l.a(buffer, end, buffer, start, count-end);
        count -= end - start;
      }
      return this;
    }

    /// <summary>
    /// Replaces every occurrence of 'pattern' with 'replacement', starting
    /// the search at 'fromIndex'.
    /// </summary>
    internal ByteBuffer ReplaceAll(byte[] pattern, byte[] replacement, int fromIndex) {
      // A start index outside the valid bytes leaves the buffer unchanged.
      if (fromIndex >= 0 && fromIndex < count) {
        while (true) {
          int index = IndexOf(pattern, fromIndex);
          if (index == -1) break;
          int oldEnd = index + pattern.Length;  // end of old sequence
          int newEnd = index + replacement.Length;  // end of new sequence
          // Growth is negative when the replacement is shorter; the shift below then moves the
          // tail left and count shrinks.
          int growth = newEnd - oldEnd;
          EnsureCapacity(growth);
          // The shift must come before the copy, or the replacement would overwrite the tail that
          // still has to move.
          j2cs.ips62c31l.a(buffer, oldEnd/*srcOffset*/, buffer, newEnd/*destOffset*/, count-oldEnd); // Shift the remaining data (if needed).
          j2cs.ips62c31l.a(replacement, 0, buffer, index, replacement.Length);  // Copy over new data.
          // Resuming after the inserted bytes keeps a replacement that contains the pattern from
          // being matched again, so the loop ends.
          fromIndex = index + replacement.Length; // Start searching from end of new sequence next time.
          count += growth;
        }
      }
      return this;
    }

    /// <summary>
    /// Replaces every occurrence of 'pattern' with 'replacement'.
    /// </summary>
    internal ByteBuffer ReplaceAll(byte[] pattern, byte[] replacement) {
      return ReplaceAll(pattern, replacement, 0);
    }

    /// <summary>
    /// Makes sure the buffer can hold at least 'additional' additional bytes.
    /// </summary>
    private void EnsureCapacity(int additional) {
      int required = count + additional;
      if (buffer.Length < required) {
        // Grows to a quarter more than needed so repeated appends do not reallocate each time.
        // Example: 300 required gives a 375-byte array.
        byte[] grown = new byte[required + (required / 4)];
        j2cs.ips62c31l.a(buffer, 0, grown, 0, count);
        buffer = grown;
        if (collectOnGrow) System.GC.Collect();
      }
    }

    /// <summary>
    /// Searches for an occurance of 'pattern' in 'source'.
    /// </summary>
    internal static int IndexOf(byte[] source, byte[] pattern, int fromIndex) {
      int index = IndexOf(source, pattern, fromIndex, source.Length);
      return index;
    }
 
    /// <summary>
    /// Searches for an occurance of 'pattern' in 'source'.
    /// </summary>
    internal static int IndexOf(byte[] source, byte[] pattern, int fromIndex, int toIndex) {
      // Example: toIndex 10 and a 3-byte pattern give limit 8, so the last start tried is 7, whose
      // match ends at 9.
      int limit = toIndex - pattern.Length + 1;  // No point in considering indexes where pattern can't fit.
      // An empty pattern is never found.
      if (pattern.Length == 0 || limit < 0) return -1;
      byte first = pattern[0];
      for (int i = fromIndex; i < limit; i++) {
        if (source[i] == first) {
          int j = 1;
          for (; j < pattern.Length; j++) if (source[i+j] != pattern[j]) break;
          if (j == pattern.Length) return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Searches for an occurance of 'pattern' in 'source'.
    /// </summary>
    internal static int IndexOf(byte[] source, byte[] pattern) {
      return IndexOf(source, pattern, 0, source.Length);
    }

    /// <summary>
    /// Searches for an occurance of the given bytes.
    /// </summary>
    internal int IndexOf(byte[] pattern, int fromIndex) {
      // Searches only the valid bytes, not the spare capacity behind them.
      return IndexOf(buffer, pattern, fromIndex, count);
    }
    
    /// <summary>
    /// Searches for an occurance of the given pattern.
    /// </summary>
    internal int IndexOf(byte[] pattern) {
      return IndexOf(buffer, pattern, 0, count);
    }

    /// <summary>
    /// Searches for an occurance of the given pattern looking
    /// backwards.
    /// </summary>
    internal static int LastIndexOf(byte[] source, byte[] pattern, int fromIndex, int toIndex) {
      // Moves the start back so a match beginning there still fits before the original fromIndex
      // position ends.
      fromIndex -= pattern.Length-1;
      if (fromIndex < 0) return -1;
      byte first = pattern[0];
      // toIndex is exclusive here; -1 lets index 0 be tested.
      for (int i = fromIndex; i > toIndex; i--) {
        if (source[i] == first) {
          int j = 1;
          for (; j < pattern.Length; j++) if (source[i+j] != pattern[j]) break;
          if (j == pattern.Length) return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Searches for an occurance of the given pattern in the buffer, from
    /// the end of the buffer.
    /// </summary>
    internal int LastIndexOf(byte[] pattern) {
      return LastIndexOf(buffer, pattern, count - 1, -1);
    }

    /// <summary>
    ///  Obtains a copy of the valid buffer contents.
    /// </summary>
    internal byte[] ToArray() {
      // Returns a new array of exactly Size() bytes, so the spare capacity is not exposed.
      byte[] copy = new byte[count];
      j2cs.ips62c31l.a(buffer, 0, copy, 0, count);
      return copy;
    }

    /// <summary>
    ///  Obtains a copy of a part of the buffer contents.
    /// Start index is inclusive.
    /// End index is not inclusive.
    /// </summary>
    internal byte[] ToArray(int start, int end) {
      byte[] copy = new byte[end - start];
      j2cs.ips62c31l.a(buffer, start, copy, 0, end-start);
      return copy;
    }
    
    internal int Size() {
      return count;
    }

    /// <summary>
    /// Obtains a reference to the encapsualted buffer.  It will be
    /// one of that was passed in or an auto-generated one.  The
    /// Size() always indicates the number of bytes that were actually
    /// put in the buffer in any case.  The buffer can be reused later
    /// after Reset() is called.
    /// </summary>
    internal byte[] GetBuffer() {
      return buffer;
    }

    /// <summary>
    /// Test whether the contents of two byte arrays are equal.
    /// </summary>
    internal static bool AreEqual(byte[] first, byte[] second) {
      // Two null arrays count as unequal.
      if (first == null || second == null || first.Length != second.Length) return false;
      for (int i = 0; i < first.Length; i++)
        if (first[i] != second[i]) return false;
      return true;
    }
  }
}
