/*
 * Unsafe helpers over raw 32-bit memory layouts for narrow and wide strings, paths, string sets,
 * name/value maps, growable pointer arrays and owned buffers, reading fields at fixed byte offsets
 * through int and uint casts. The path tests combine terminator scans with character checks and
 * the abq test to classify UNC, drive-absolute, relative, "." and ".." forms. The map functions
 * edit an embedded pair set at byte 48 and then call aef. The buffer and array functions share one
 * ownership rule: they call auf on memory only when an owns flag or stored pointer says so, then
 * zero the fields.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsWideStringBlank(DWString* a)
    {
        // A null DWString pointer counts as blank, the same as a null or empty text buffer.
        if (a == null)
        {
            return true;
        }
        // The first int of the DWString is the text pointer, the same field GetWidePointer reads.
        char* p = (char*)*(int*)a;
        if (p == null)
        {
            return true;
        }
        while (*p != 0)
        {
            char ch = *p;
            // Anything above 32 ends the scan as non-blank. Of the remaining low values, only
            // space and tab through carriage return (9..13) count as blank, so a 0x01 control
            // character also returns false.
            if (ch > 32)
                return false;
            if (ch != ' ' && (ch < 9 || ch > 13))
                return false;
            p++;
        }
        return true;
    }
    /// <summary>
    /// Returns the tail after the last slash or backslash, the whole string when there is no
    /// separator, or null for a null or empty input.
    /// </summary>
    internal unsafe static sbyte* GetFileNamePointer(sbyte* fn, int fZeroLenOK)
    {
        if (fn == null || *fn == 0)
        {
            return null;
        }
        sbyte* end = fn;
        do
        {
            end++;
        }
        while (*end != 0);
        // last is the index of the final character. For "a/b" it is 2, and the scan finds '/' at
        // index 1 and returns "b".
        int last = (int)(end - fn - 1);
        // With fZeroLenOK 0 the final character is not scanned, so a trailing separator is not
        // used. For "dir\" the scan covers indices 2..0 and returns the whole "dir\". With a
        // nonzero flag it returns an empty tail at fn+4.
        if (fZeroLenOK == 0)
        {
            last = last - 1;
        }
        // This is reached only for a one-character string with fZeroLenOK 0.
        if (last < 0)
        {
            return null;
        }
        for (int i = last; i >= 0; i--)
        {
            sbyte ch = fn[i];
            if (ch == '\\' || ch == '/')
                return fn + i + 1;
        }
        return fn;
    }
    internal unsafe static void SetPathAndTail(DFilename* pFileName, DString* path, DString* tail)
    {
        abe(pFileName, tail);
        abk(pFileName, path);
    }
    /// <summary>
    /// Accepts only backslash forms: two leading backslashes, a host that does not start with a
    /// backslash, and a further backslash after it. So \\h\s gives 1, while \\host and \\\x give 0.
    /// </summary>
    internal unsafe static int IsUncPath(sbyte* s)
    {
        if (s == null || *s == 0)
        {
            return 0;
        }
        sbyte* end = s;
        do
        {
            end++;
        }
        while (*end != 0);
        // The unsigned cast of the length rejects anything shorter than four characters, the
        // minimum for \\h\s.
        if ((uint)(end - s) < 4)
            return 0;
        if (s[0] != '\\' || s[1] != '\\')
            return 0;
        sbyte* host = s + 2;
        if (*host == '\\')
            return 0;
        // Returns 1 when avr, given host and a backslash, returns a non-null pointer.
        return (avr(host, '\\') != null) ? 1 : 0;
    }
    internal unsafe static int IsUncPathWide(char* s)
    {
        if (s == null || *s == 0)
        {
            return 0;
        }
        char* end = s;
        do
        {
            end++;
        }
        while (*end != 0);
        if ((uint)(end - s) < 4)
            return 0;
        if (s[0] != '\\' || s[1] != '\\')
            return 0;
        char* host = s + 2;
        if (*host == '\\')
            return 0;
        return (wcschr(host, '\\') != null) ? 1 : 0;
    }
    /// <summary>
    /// Returns 1 only for at least three characters in the form letter, colon, slash or backslash.
    /// "C:\x" and "C:/" pass, while "C:" and "C:x" fail.
    /// </summary>
    internal unsafe static int IsDriveAbsolutePath(sbyte* s)
    {
        if (s == null || *s == 0)
        {
            return 0;
        }
        sbyte* end = s;
        do
        {
            end++;
        }
        while (*end != 0);
        if ((uint)(end - s) < 3)
            return 0;
        // Ascii_IsAlpha also accepts any byte of 128 or above, so such a first byte counts as a
        // drive letter.
        if (Ascii_IsAlpha(s[0]) && s[1] == ':')
        {
            sbyte ch = s[2];
            if (ch == '\\' || ch == '/')
                return 1;
        }
        return 0;
    }
    /// <summary>
    /// s must be non-null, since its first character is read before any check. A leading separator
    /// is never relative. Otherwise the path is relative only when it is not drive-absolute, not
    /// UNC, and abq returns 0.
    /// </summary>
    internal unsafe static int IsRelativePath(sbyte* s)
    {
        sbyte ch = *s;
        if (ch == '\\' || ch == '/')
        {
            return 0;
        }
        if (IsDriveAbsolutePath(s) == 0 && IsUncPath(s) == 0 && abq(s) == 0)
        {
            return 1;
        }
        return 0;
    }
    internal unsafe static int IsDriveAbsolutePathWide(char* s)
    {
        if (s == null || *s == 0)
        {
            return 0;
        }
        char* end = s;
        do
        {
            end++;
        }
        while (*end != 0);
        if ((uint)(end - s) < 3)
            return 0;
        // The cast to sbyte keeps only the low byte of the character before the letter test.
        if (Ascii_IsAlpha((sbyte)s[0]) && s[1] == ':')
        {
            char ch = s[2];
            if (ch == '\\' || ch == '/')
                return 1;
        }
        return 0;
    }
    internal unsafe static int IsRelativePathWide(char* s)
    {
        char ch = *s;
        if (ch == '\\' || ch == '/')
        {
            return 0;
        }
        if (IsDriveAbsolutePathWide(s) == 0 && IsUncPathWide(s) == 0 && abq(s) == 0)
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Matches exactly "..": "..\" and "..." both give 0.
    /// </summary>
    internal unsafe static int IsParentDirectory(sbyte* s)
    {
        if (s == null)
        {
            return 0;
        }
        sbyte* end = s;
        if (*s != 0)
        {
            do
            {
                end++;
            }
            while (*end != 0);
        }
        // The scan leaves end at s for an empty string, so the length test fails cleanly.
        if (end - s == 2 && s[0] == '.' && s[1] == '.')
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Matches exactly "."; a null or empty string gives 0.
    /// </summary>
    internal unsafe static int IsCurrentDirectory(sbyte* s)
    {
        if (s == null)
        {
            return 0;
        }
        sbyte* end = s;
        if (*s != 0)
        {
            do
            {
                end++;
            }
            while (*end != 0);
        }
        if (end - s == 1 && s[0] == '.')
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// The count is the first int, and GetToken reads the same object as a DStringSet.
    /// </summary>
    internal unsafe static int GetTokenCount(TokenizedFilename* a)
    {
        return *(int*)a;
    }
    internal unsafe static sbyte* GetToken(TokenizedFilename* a, int iPos)
    {
        // Negative or too-large positions give null instead of reaching adr.
        if (iPos >= 0 && iPos < *(int*)a)
        {
            return adr((DStringSet*)a, iPos);
        }
        return null;
    }
    internal unsafe static int GetReserveCount(TokenizedFilename* a)
    {
        // Reads the int stored at byte offset 40 of the token object.
        return *(int*)((uint)a + 40);
    }
    internal unsafe static void ClearTokens(TokenizedFilename* a)
    {
        adf((DStringSet*)a);
    }
    /// <summary>
    /// p must be non-null. A short input such as "." stops at the terminator through the &amp;&amp;
    /// chain, so p[2] is never read. "..\x" gives 1 and ".." gives 0.
    /// </summary>
    internal unsafe static int StartsWithParentDirectory(sbyte* p)
    {
        if (p[0] == '.' && p[1] == '.')
        {
            sbyte ch = p[2];
            if (ch == '\\' || ch == '/')
                return 1;
        }
        return 0;
    }
    /// <summary>
    /// Measures a block of zero-terminated strings that ends with an empty string, counting every
    /// terminator. For "a\0bc\0\0" p stops at index 5 and the result is 6. An empty block "\0"
    /// gives 1.
    /// </summary>
    internal unsafe static int GetStringBlockSize(sbyte* ptr)
    {
        sbyte* p = ptr;
        while (*p != 0)
        {
            while (*p != 0)
            {
                p++;
            }
            p++;
        }
        return (int)(p - ptr + 1);
    }
    internal unsafe static void AddPairIfNonBlank(DStringSet* a, sbyte* f, sbyte* v)
    {
        // Both parts must be non-blank, or neither is added. This keeps names and values
        // alternating in the set.
        if (!strIsBlank(f) && !strIsBlank(v))
        {
            acz(a, f, -1);
            acz(a, v, -1);
        }
    }
    /// <summary>
    /// Same pairing rule as AddPairIfNonBlank, but narrow inputs are added to a wide set through
    /// ahj.
    /// </summary>
    internal unsafe static void AddWidePairIfNonBlank(DWStringSet* a, sbyte* f, sbyte* v)
    {
        if (!strIsBlank(f) && !strIsBlank(v))
        {
            ahj(a, f);
            ahj(a, v);
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryGetNextValue(DStringSet* a, sbyte* f, DString* v)
    {
        // Treats the set as alternating items. The value is the item right after f's position.
        int iPos = adl(a, f);
        if (iPos < 0)
            return false;
        // Fails when f is the last item, for example when f is at index 1 of a two-item set. On
        // false, v is left untouched.
        int next = iPos + 1;
        if (next >= *(int*)a)
            return false;
        // xt is called with v and the item at position next.
        xt(v, adr(a, next));
        return true;
    }
    /// <summary>
    /// Calls auf on the pointer at offset 12 (the field GetBuffer reads) and zeroes it, so a second
    /// call does nothing. The count at 0 and the length at 4 are not changed.
    /// </summary>
    internal unsafe static void ReleaseBuffer(DStringSet* a)
    {
        uint buffer = (uint)*(int*)((uint)a + 12);
        if (buffer != 0)
        {
            auf(buffer);
            *(int*)((uint)a + 12) = 0;
        }
    }
    internal unsafe static int GetCount(DStringSet* a)
    {
        return *(int*)a;
    }
    internal unsafe static sbyte* GetBuffer(DStringSet* a)
    {
        return (sbyte*)*(int*)((uint)a + 12);
    }
    internal unsafe static int GetDataLength(DStringSet* a)
    {
        return *(int*)((uint)a + 4);
    }
    /// <summary>
    /// Offset 60 is the offset-12 field of the pair set embedded at byte 48 of other, the same
    /// field GetStringData reads. It is passed to acw on a's pair set with length -1, then aef
    /// runs.
    /// </summary>
    internal unsafe static DStringMap* CopyFrom(DStringMap* a, DStringMap* other)
    {
        acw((DStringSet*)((uint)a + 48), (sbyte*)*(int*)((uint)other + 60), -1);
        aef(a);
        return a;
    }
    /// <summary>
    /// Same steps as CopyFrom, without returning a.
    /// </summary>
    internal unsafe static void AssignMap(DStringMap* a, DStringMap* other)
    {
        acw((DStringSet*)((uint)a + 48), (sbyte*)*(int*)((uint)other + 60), -1);
        aef(a);
    }
    internal unsafe static void SetValue(DStringMap* a, sbyte* aName, sbyte* aValue, int valueLen)
    {
        // aei gives the pair index. Names and values sit side by side, so pair index 2 is item 4.
        int index = aei(a, aName, 0);
        if (index >= 0)
        {
            // Removing the same position twice deletes the name and then the value that shifted
            // into its place (items 4 and 5 for pair 2).
            ado((DStringSet*)((uint)a + 48), index * 2);
            ado((DStringSet*)((uint)a + 48), index * 2);
            aef(a);
        }
        DStringSet* pairs = (DStringSet*)((uint)a + 48);
        // The new pair is always appended, so updating an existing name moves it to the end of the
        // set.
        acz(pairs, aName, -1);
        acz(pairs, aValue, valueLen);
        aef(a);
    }
    internal unsafe static void RemoveKey(DStringMap* a, sbyte* aName)
    {
        // A missing name leaves the map unchanged and does not call aef.
        int pos = aei(a, aName, 0);
        if (pos >= 0)
        {
            int itemIndex = pos * 2;
            DStringSet* pairs = (DStringSet*)((uint)a + 48);
            ado(pairs, itemIndex);
            ado(pairs, itemIndex);
            aef(a);
        }
    }
    internal unsafe static void AddEntry(DStringMap* a, sbyte* aName, sbyte* aValue, int valueLen, int fBuildTables)
    {
        // Unlike SetValue, this never looks for an existing name, so duplicate names can be
        // stored. With fBuildTables 0, aef is not called.
        acz((DStringSet*)((uint)a + 48), aName, -1);
        acz((DStringSet*)((uint)a + 48), aValue, valueLen);
        if (fBuildTables != 0)
            aef(a);
    }
    internal unsafe static void AppendRaw(DStringMap* a, sbyte* buf, int aLen)
    {
        // Passes the raw buffer and length to acw on the pair set, then calls aef.
        acw((DStringSet*)((uint)a + 48), buf, aLen);
        aef(a);
    }
    internal unsafe static sbyte* GetStringData(DStringMap* a)
    {
        return (sbyte*)*(int*)((uint)a + 60);
    }
    internal unsafe static int GetPairCount(DStringMap* a)
    {
        // Offset 52 is the offset-4 field of the pair set at 48, the field GetDataLength reads on
        // a DStringSet.
        return *(int*)((uint)a + 52);
    }
    internal unsafe static void AddWidePair(DWStringSet* a, char* f, char* v)
    {
        // Applies the wide blank test to both parts before adding either, to keep names and values
        // paired.
        if (!strIsBlank(f) && !strIsBlank(v))
        {
            aey(a, f, -1);
            aey(a, v, -1);
        }
    }
    /// <summary>
    /// Wide-set layout: the count is at 0, the length at 12 and the buffer pointer at 16.
    /// </summary>
    internal unsafe static int GetWideCount(DWStringSet* a)
    {
        return *(int*)a;
    }
    internal unsafe static char* GetWideBuffer(DWStringSet* a)
    {
        return (char*)*(int*)((uint)a + 16);
    }
    internal unsafe static int GetWideLength(DWStringSet* a)
    {
        return *(int*)((uint)a + 12);
    }
    internal unsafe static int HasUrlScheme(DUrl* a)
    {
        // Runs the same abq test that IsAbsoluteFilename uses on the text pointer at offset 8.
        if (abq((sbyte*)*(int*)((uint)a + 8)) != 0)
        {
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Calls auf on the text only when the owns byte at 12 is set. The pointer at 8 is cleared
    /// either way, and offsets 0 and 4 are left as they are.
    /// </summary>
    internal unsafe static void ResetUrlBuffer(DUrl* a)
    {
        int* text = (int*)((uint)a + 8);
        uint buffer = (uint)*text;
        if (buffer != 0)
        {
            sbyte* ownsBuffer = (sbyte*)((uint)a + 12);
            if (*ownsBuffer != 0)
            {
                auf(buffer);
                *ownsBuffer = 0;
            }
        }
        *text = 0;
    }
    /// <summary>
    /// Never returns null for a non-null str. A missing character yields the terminator, so "ab"
    /// searched for 'x' gives str+2.
    /// </summary>
    internal unsafe static sbyte* FindCharOrEnd(sbyte* str, sbyte ch)
    {
        if (str == null)
        {
            return null;
        }
        sbyte* found = avr(str, (int)ch);
        if (found == null)
        {
            sbyte* end = str;
            if (*str != 0)
            {
                do
                {
                    end++;
                }
                while (*end != 0);
            }
            found = end;
        }
        return found;
    }
    /// <summary>
    /// len is the capacity including the terminator. With len 3 and t "abcd", 'a' and 'b' are
    /// copied, the third pass breaks, and s ends as "ab".
    /// </summary>
    internal unsafe static void strCopy(sbyte* s, sbyte* t, uint len)
    {
        if (t != null)
        {
            if (s != null)
            {
                sbyte c = *t;
                while (c != 0)
                {
                    uint remaining = len;
                    len = unchecked(len - 1);
                    if (remaining <= 1)
                        break;
                    *s = c;
                    s++;
                    t++;
                    c = *t;
                }
                *s = 0;
            }
        }
        else if (s != null && len > 0)
        {
            *s = 0;
        }
    }
    /// <summary>
    /// Wide copy with the same capacity rule as the narrow strCopy.
    /// </summary>
    internal unsafe static void strCopy(char* s, char* t, uint len)
    {
        if (t != null)
        {
            if (s != null)
            {
                char c = *t;
                while (c != 0)
                {
                    uint remaining = len;
                    len = unchecked(len - 1);
                    if (remaining <= 1)
                        break;
                    *s = c;
                    s++;
                    t++;
                    c = *t;
                }
                *s = '\0';
            }
        }
        else if (s != null && len > 0)
        {
            *s = '\0';
        }
    }
    /// <summary>
    /// Widening to long keeps num*scale from overflowing int before the division. For 3/4 at scale
    /// 100 the result is 300/4 = 75, and a zero denominator gives 0.
    /// </summary>
    internal static int ScaleValue(int num, int denom, int scale)
    {
        if (denom == 0)
            return 0;
        else
            return (int)((long)num * (long)scale / denom);
    }
    /// <summary>
    /// scale is promoted to long, so the product is computed in 64 bits. Division truncates toward
    /// zero.
    /// </summary>
    internal static int ScaleValue64(long num, long denom, int scale)
    {
        if (denom == 0)
            return 0;
        else
            return (int)(scale * num / denom);
    }
    /// <summary>
    /// The count is at 4 and the slot array at 8, with 4-byte slots. An out-of-range index returns
    /// the array base, the same result as index 0.
    /// </summary>
    internal unsafe static sbyte** GetNarrowItemAt(NarrowStringArray* a, int i)
    {
        if (i >= 0 && i < *(int*)((uint)a + 4))
            return (sbyte**)(i * 4 + *(int*)((uint)a + 8));
        else
            return (sbyte**)*(int*)((uint)a + 8);
    }
    internal unsafe static sbyte** GetNarrowItems(NarrowStringArray* a)
    {
        return (sbyte**)*(int*)((uint)a + 8);
    }
    internal unsafe static int GetNarrowCount(NarrowStringArray* a)
    {
        return *(int*)((uint)a + 4);
    }
    /// <summary>
    /// Layout: the element count is at 0, the data pointer at 4 and the owns flag at 8. A size of
    /// zero or less leaves an empty, unowned buffer.
    /// </summary>
    internal unsafe static ByteBuffer* InitBuffer(ByteBuffer* a, int aSize)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        if (aSize > 0)
        {
            AllocateBuffer(a, aSize);
        }
        return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool AllocateBuffer(ByteBuffer* a, int aCount)
    {
        // The old data is passed to auf only when the owns flag is set. Attached, unowned data is
        // just dropped.
        uint oldBuffer = (uint)*(int*)((uint)a + 4);
        if (oldBuffer != 0 && *(int*)((uint)a + 8) != 0)
        {
            auf(oldBuffer);
        }
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(int*)a = 0;
        int byteCount;
        // Each element takes two bytes, matching the char pointer GetBufferPointer returns. A
        // negative aCount fails the unsigned test and requests -1 bytes.
        if ((uint)aCount <= 2147483647u)
        {
            byteCount = aCount << 1;
        }
        else
        {
            byteCount = -1;
        }
        void* buffer = avd((uint)byteCount);
        *(int*)((uint)a + 4) = (int)buffer;
        if (buffer != null)
        {
            *(int*)((uint)a + 8) = 1;
            *(int*)a = aCount;
            return true;
        }
        // After a failed request for more than three elements, it retries with three. The retry's
        // result is ignored, so false is returned even if a three-element buffer now exists. The
        // recursion stops because 3 is not above 3.
        if (aCount > 3)
        {
            AllocateBuffer(a, 3);
        }
        return false;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool TryResizeBuffer(ByteBuffer* a, int newSize)
    {
        // Succeeds only when agc returns 0.
        return agc(a, newSize) == 0;
    }
    internal unsafe static char** GetWideItemAt(WideStringArray* a, int i)
    {
        // Same layout and out-of-range rule as GetNarrowItemAt, for wide items.
        if (i >= 0 && i < *(int*)((uint)a + 4))
        {
            return (char**)(i * 4 + *(int*)((uint)a + 8));
        }
        else
        {
            return (char**)*(int*)((uint)a + 8);
        }
    }
    internal unsafe static int GetWideArrayCount(WideStringArray* a)
    {
        return *(int*)((uint)a + 4);
    }
    /// <summary>
    /// Zeroes offset 0 (the size GetOrGrowNarrowSlot checks before calling agk), the count at 4,
    /// the items at 8 and the fields at 16 and 20; offset 12 is not written. Sizes below 1 are
    /// raised to 1 before agk.
    /// </summary>
    internal unsafe static NarrowStringArray* InitNarrowArray(NarrowStringArray* a, int aSize)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(int*)((uint)a + 16) = 0;
        *(int*)((uint)a + 20) = 0;
        if (aSize < 1)
        {
            aSize = 1;
        }
        agk(a, aSize);
        return a;
    }
    internal unsafe static void FreeNarrowArray(NarrowStringArray* a)
    {
        // Releases the item array and zeroes the size and count. The spare pointer at 20 is kept.
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
    }
    internal unsafe static sbyte** GetOrGrowNarrowSlot(NarrowStringArray* a, int i)
    {
        // Grows through agk only when i reaches the size at offset 0.
        if (i >= *(int*)a)
        {
            agk(a, i + 1);
        }
        // The count only rises. Asking for slot 5 with count 2 sets the count to 6 and returns the
        // address of slot 5.
        if (i >= *(int*)((uint)a + 4))
        {
            *(int*)((uint)a + 4) = i + 1;
        }
        return (sbyte**)(i * 4 + *(int*)((uint)a + 8));
    }
    /// <summary>
    /// Wide counterpart of InitNarrowArray, using agm instead of agk.
    /// </summary>
    internal unsafe static WideStringArray* InitWideArray(WideStringArray* a, int aSize)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(int*)((uint)a + 16) = 0;
        *(int*)((uint)a + 20) = 0;
        if (aSize < 1)
        {
            aSize = 1;
        }
        agm(a, aSize);
        return a;
    }
    internal unsafe static void FreeWideArray(WideStringArray* a)
    {
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
    }
    /// <summary>
    /// Wide counterpart of GetOrGrowNarrowSlot: grows through agm, raises the count to i+1 and
    /// returns the slot address.
    /// </summary>
    internal unsafe static char** GetOrGrowWideSlot(WideStringArray* a, int i)
    {
        if (i >= *(int*)a)
        {
            agm(a, i + 1);
        }
        if (i >= *(int*)((uint)a + 4))
        {
            *(int*)((uint)a + 4) = i + 1;
        }
        return (char**)(i * 4 + *(int*)((uint)a + 8));
    }
    /// <summary>
    /// Only the item array is released. The size and count keep their values.
    /// </summary>
    internal unsafe static void ReleaseNarrowItems(NarrowStringArray* a)
    {
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
    }
    internal unsafe static void ReleaseWideItems(WideStringArray* a)
    {
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
    }
    /// <summary>
    /// Releases the current items, then adopts the pointer stored earlier by SetNarrowItemsBuffer
    /// and clears that field. SetNarrowItemsBuffer must therefore be called first; otherwise the
    /// items become null. The count at 4 is not changed.
    /// </summary>
    internal unsafe static void ResetNarrowArray(NarrowStringArray* a, int aSize)
    {
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
        *(int*)((uint)a + 8) = *(int*)((uint)a + 20);
        *(int*)((uint)a + 20) = 0;
        *(int*)a = aSize;
    }
    internal unsafe static void SetNarrowItemsBuffer(NarrowStringArray* a, sbyte** t)
    {
        *(int*)((uint)a + 20) = (int)t;
    }
    /// <summary>
    /// Wide counterpart of ResetNarrowArray, adopting the pointer stored by SetWideItemsBuffer.
    /// </summary>
    internal unsafe static void ResetWideArray(WideStringArray* a, int aSize)
    {
        uint num = (uint)*(int*)((uint)a + 8);
        if (num != 0)
        {
            auf(num);
            *(int*)((uint)a + 8) = 0;
        }
        *(int*)((uint)a + 8) = *(int*)((uint)a + 20);
        *(int*)((uint)a + 20) = 0;
        *(int*)a = aSize;
    }
    internal unsafe static void SetWideItemsBuffer(WideStringArray* a, char** t)
    {
        *(int*)((uint)a + 20) = (int)t;
    }
    /// <summary>
    /// Takes pData by pointer, without copying. fShouldDelete becomes the owns flag, so later calls
    /// to FreeBuffer, AllocateBuffer or DisposeBuffer pass it to auf only when the flag is nonzero.
    /// </summary>
    internal unsafe static void AttachBuffer(ByteBuffer* a, char* pData, int aCount, int fShouldDelete)
    {
        uint num = (uint)*(int*)((uint)a + 4);
        if (num != 0 && *(int*)((uint)a + 8) != 0)
        {
            auf(num);
        }
        *(int*)((uint)a + 4) = (int)pData;
        *(int*)a = aCount;
        *(int*)((uint)a + 8) = fShouldDelete;
    }
    internal unsafe static void FreeBuffer(ByteBuffer* a)
    {
        uint num = (uint)*(int*)((uint)a + 4);
        if (num != 0 && *(int*)((uint)a + 8) != 0)
        {
            auf(num);
        }
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(int*)a = 0;
    }
    /// <summary>
    /// Unlike FreeBuffer, this zeroes the three fields without calling auf.
    /// </summary>
    internal unsafe static void ClearBuffer(ByteBuffer* a)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsSentryOk(std.cm.sentry* a)
    {
        // Reads the byte at offset 4 of the sentry.
        return *(byte*)((uint)a + 4) != 0;
    }
    internal unsafe static int IsLessThan(DString* a, sbyte* other)
    {
        // Returns 1 only when ahe gives a negative result.
        return ahe(a, other) < 0 ? 1 : 0;
    }
    internal unsafe static void Ascii_strupr(sbyte* s)
    {
        sbyte ch = *s;
        while (ch != 0)
        {
            sbyte upper;
            // (byte)(ch+159) wraps lowercase ASCII into 0..25: 'a' (97) becomes 0 and 'z' (122)
            // becomes 25. Other bytes, including those of 128 and above, are left unchanged. 'q'
            // (113) becomes 'Q' (81).
            if ((byte)(ch + 159) <= 25)
            {
                upper = (sbyte)(ch - 32);
            }
            else
            {
                upper = ch;
            }
            *s = upper;
            s++;
            ch = *s;
        }
    }
    internal static sbyte AsciiToUpper(sbyte ch)
    {
        if ((byte)(ch + 159) <= 25)
        {
            return (sbyte)(ch - 32);
        }
        return ch;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Ascii_IsDigit(sbyte c)
    {
        // (byte)(c+208) maps '0'..'9' (48..57) onto 0..9. Every other value wraps above 9.
        return (byte)(c + 208) <= 9;
    }
    internal unsafe static sbyte* GetUrlString(DUrl* a)
    {
        return (sbyte*)*(int*)((uint)a + 8);
    }
    internal unsafe static DString* AssignString(DString* a, DString* ds)
    {
        // Passes the source text pointer at 8 and its length at 0 to ahh.
        ahh(a, (sbyte*)*(int*)((uint)ds + 8), *(int*)ds);
        return a;
    }
    internal unsafe static void SetFromBytes(DString* a, sbyte* source, uint bytes)
    {
        ahh(a, source, (int)bytes);
    }
    /// <summary>
    /// Zeroes offsets 0, 4 and 8 and the owns byte at 12, the same layout InitFilename uses, then
    /// calls xk with 1023.
    /// </summary>
    internal unsafe static DUrl* InitUrl(DUrl* a)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(sbyte*)((uint)a + 12) = 0;
        xk((DString*)a, 1023);
        return a;
    }
    /// <summary>
    /// Returns 0 for a null pointer, and otherwise the character count excluding the terminator.
    /// </summary>
    internal unsafe static int sstrlen(sbyte* s)
    {
        if (s != null)
        {
            sbyte* end = s;
            if (*s != 0)
            {
                do
                {
                    end++;
                }
                while (*end != 0);
            }
            return (int)(end - s);
        }
        return 0;
    }
    internal unsafe static DFilename* InitFilename(DFilename* a)
    {
        *(int*)a = 0;
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(sbyte*)((uint)a + 12) = 0;
        xk((DString*)a, 1023);
        return a;
    }
    internal unsafe static int IsEmptyString(DString* a)
    {
        // Whitespace-only text counts as empty, not just zero-length text.
        return strIsBlank((sbyte*)*(int*)((uint)a + 8)) ? 1 : 0;
    }
    /// <summary>
    /// Same ownership rule as ResetUrlBuffer: auf runs only when the byte at 12 is set, and the
    /// text pointer is cleared either way.
    /// </summary>
    internal unsafe static void ResetFilename(DFilename* a)
    {
        int* text = (int*)((uint)a + 8);
        uint buffer = (uint)*text;
        if (buffer != 0)
        {
            sbyte* ownsBuffer = (sbyte*)((uint)a + 12);
            if (*ownsBuffer != 0)
            {
                auf(buffer);
                *ownsBuffer = 0;
            }
        }
        *text = 0;
    }
    internal unsafe static DFilename* SetFilename(DFilename* a, sbyte* s)
    {
        xj((DString*)a, s);
        return a;
    }
    internal static int IsSeparatorWide([MarshalAs(UnmanagedType.U2)] char c)
    {
        if (c == '\\' || c == '/')
        {
            return 1;
        }
        return 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Ascii_IsAlpha(sbyte c)
    {
        if (c >= 65 && c <= 90)
        {
            return true;
        }
        if (c >= 97 && c <= 122)
        {
            return true;
        }
        // Every negative value, meaning bytes 128..255, counts as alphabetic.
        return c < 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool strIsBlank(sbyte* p)
    {
        if (p == null || *p == 0)
        {
            return true;
        }
        sbyte ch = *p;
        // A first byte above 32 or of 128 and above ends the test at once as non-blank.
        if (ch > 32 || ch < 0)
        {
            return false;
        }
        while (ch != 0)
        {
            if (ch > 32)
                return false;
            if (ch != 32 && (ch < 9 || ch > 13))
                return false;
            p++;
            ch = *p;
        }
        return true;
    }
    internal unsafe static void SetFromWide(DString* a, char* text)
    {
        // A null text gives length 0, so xq is still called.
        int length;
        if (text != null)
        {
            char* end = text;
            if (*text != 0)
            {
                do
                {
                    end++;
                }
                while (*end != 0);
            }
            length = (int)(end - text);
        }
        else
        {
            length = 0;
        }
        xq(a, text, length);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool strIsBlank(char* p)
    {
        if (p == null || *p == 0)
        {
            return true;
        }
        char ch = *p;
        if (ch > 32)
        {
            return false;
        }
        while (ch != 0)
        {
            if (ch > 32)
                return false;
            if (ch != ' ' && (ch < 9 || ch > 13))
                return false;
            p++;
            ch = *p;
        }
        return true;
    }
    internal unsafe static int Ascii_stricmp(sbyte* a, sbyte* b)
    {
        sbyte ch = *a;
        sbyte ch1 = *b;
        while (ch != 0 && ch1 != 0)
        {
            // Folding to uppercase decides the order: "abc" against "ABD" returns 'C' - 'D' = -1,
            // and '_' (95) sorts after 'a' (folded to 65).
            int diff = AsciiToUpper(ch) - AsciiToUpper(ch1);
            if (diff != 0)
                return diff;
            a++;
            b++;
            ch = *a;
            ch1 = *b;
        }
        // When one string runs out first, the longer one is greater: remaining characters in a
        // give 1, and remaining characters in b give -1.
        if (a != null && ch != 0)
        {
            return 1;
        }
        if (b != null && ch1 != 0)
        {
            return -1;
        }
        return 0;
    }
    internal unsafe static int IsAbsoluteFilename(DFilename* a)
    {
        // These three tests read the text pointer at offset 8.
        return abq((sbyte*)*(int*)((uint)a + 8));
    }
    internal unsafe static int IsUncFilename(DFilename* a)
    {
        return IsUncPath((sbyte*)*(int*)((uint)a + 8));
    }
    internal unsafe static int IsDriveFilename(DFilename* a)
    {
        return IsDriveAbsolutePath((sbyte*)*(int*)((uint)a + 8));
    }
    internal static int IsSeparator(sbyte c)
    {
        if (c == '\\' || c == '/')
        {
            return 1;
        }
        return 0;
    }
    internal unsafe static DWString* AppendChar(DWString* a, [MarshalAs(UnmanagedType.U2)] char wc)
    {
        ahq(a, wc);
        return a;
    }
    internal unsafe static DWString* AppendWideString(DWString* a, char* ws)
    {
        if (ws != null && *ws != 0)
        {
            char* end = ws;
            do
            {
                end++;
            }
            while (*end != 0);
            int length = (int)(end - ws);
            aaj(a, ws, length);
        }
        return a;
    }
    internal unsafe static char* wcsstr(char* _Str, char* _SubStr)
    {
        return avp(_Str, _SubStr);
    }
    /// <summary>
    /// Copies the field at 16 into the text pointer at 0 and sets offset 8 to the field at 12 minus
    /// one.
    /// </summary>
    internal unsafe static void ResetWideString(DWString* a)
    {
        *(int*)a = *(int*)((uint)a + 16);
        *(int*)((uint)a + 8) = *(int*)((uint)a + 12) - 1;
    }
    internal unsafe static char* GetBufferPointer(ByteBuffer* a)
    {
        return (char*)*(int*)((uint)a + 4);
    }
    internal unsafe static int GetBufferCount(ByteBuffer* a)
    {
        return *(int*)a;
    }
    /// <summary>
    /// A null or empty s leaves the string unchanged instead of clearing it.
    /// </summary>
    internal unsafe static void SetWideString(DWString* a, char* s)
    {
        if (s != null && *s != 0)
        {
            char* end = s;
            do
            {
                end++;
            }
            while (*end != 0);
            int length = (int)(end - s);
            aaj(a, s, length);
        }
    }
    internal unsafe static void DisposeBuffer(ByteBuffer* a)
    {
        uint num = (uint)*(int*)((uint)a + 4);
        if (num != 0 && *(int*)((uint)a + 8) != 0)
        {
            auf(num);
        }
        *(int*)((uint)a + 4) = 0;
        *(int*)((uint)a + 8) = 0;
        *(int*)a = 0;
    }
    internal unsafe static void ReplaceChar(DString* a, sbyte from, sbyte to)
    {
        // Walks exactly the stored length from offset 0, past any embedded zeros. ReplaceChar(a,
        // 0, ' ') turns the 3-byte "a\0b" into "a b".
        sbyte* start = (sbyte*)*(int*)((uint)a + 8);
        sbyte* end = start + *(int*)a;
        if (from == 0)
        {
            for (sbyte* p = start; p < end; p++)
            {
                if (*p == 0)
                {
                    *p = to;
                }
            }
        }
        else
        {
            for (sbyte* p = start; p < end; p++)
            {
                if (*p == from)
                {
                    *p = to;
                }
            }
        }
    }
    internal unsafe static sbyte* AsBytePointer(NumImage* a)
    {
        return (sbyte*)a;
    }
    internal unsafe static sbyte* GetUtf8Pointer(DUtf8StringFromUiString* a)
    {
        return (sbyte*)*(int*)((uint)a + 8);
    }
    internal unsafe static char* GetUiStringPointer(CUiStringFromUtf8* a)
    {
        return (char*)*(int*)a;
    }
    internal unsafe static char* GetWidePointer(DWString* a)
    {
        return (char*)*(int*)a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool strIsLowChars(sbyte* s, int len)
    {
        // Reinterprets the bytes as unsigned, so values of 128 and above are treated as large
        // values by the byte overload.
        return strIsLowChars((byte*)s, len);
    }
}
