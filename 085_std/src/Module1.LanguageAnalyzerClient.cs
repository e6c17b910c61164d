/*
 * Low-level helpers for a language-analyzer client, working on raw native structs through fixed
 * byte offsets with pointers held as 32-bit ints. They cover C-string and UTF-16 length scans,
 * character tests, DString buffer access and release, and client setup, interface attach and
 * library unload. They also cover a growable WordInfoList of 20-byte entries, field-by-field
 * struct copies, and clamping of option fields. The size-prefixed structs (interface, index job,
 * search job, options) keep their byte size in the first int, and the copy helpers transfer only
 * as many bytes as both sides declare. Most helpers are stateless, but the WordInfoList and client
 * functions expect their Init function to run first so that the capacity, size and ownership
 * fields start out defined.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool strIsLowChars(byte* s, int len)
    {
        // A negative len means "measure it": the loop walks to the NUL terminator and uses that
        // distance, so an empty string gives len 0 and the method returns true.
        if (len < 0)
        {
            byte* num = s;
            if (*s != 0)
            {
                do
                {
                    num = (byte*)((nint)num + 1);
                }
                while (*num != 0);
            }
            len = (int)((nint)num - (nint)s);
        }
        int num2 = 0;
        while (num2 < len)
        {
            // Any byte above 127 fails the test, so only 7-bit ASCII passes; for example, {0x41,
            // 0xC3} returns false at the second byte.
            if (*s > 127)
            {
                return false;
            }
            s = (byte*)((nint)s + 1);
            num2++;
        }
        return true;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool Ascii_IsXDigit(sbyte c)
    {
        bool result;
        // Adding 208 and truncating to a byte is the same as subtracting 48 modulo 256, so only
        // '0'..'9' map to 0..9; every other value, including negative ones, wraps above 9.
        if ((byte)(c + 208) > 9)
        {
            int num = 0;
            result = (byte)num != 0;
        }
        else
        {
            int num = 1;
            result = (byte)num != 0;
        }
        if (result)
        {
            return true;
        }
        // After the digit test, 'a'..'f' and then 'A'..'F' are accepted, which makes the method
        // true exactly for the 22 hexadecimal characters.
        if (c >= 97 && c <= 102)
        {
            return true;
        }
        return c >= 65 && c <= 70;
    }
    internal static unsafe DString* AssignString(DString* a, sbyte c)
    {
        aib(a, c);
        return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Contains(DString* a, sbyte* substr)
    {
        bool result;
        if (xz(a, substr, 0) < 0)
        {
            int num = 0;
            result = (byte)num != 0;
        }
        else
        {
            int num = 1;
            result = (byte)num != 0;
        }
        return result;
    }
    /// <summary>
    /// The text pointer sits at offset 8 of a DString, the same slot GetCString reads; the length
    /// lives at offset 0 and is read by GetLength.
    /// </summary>
    internal static unsafe sbyte* GetText(DString* a)
    {
        return (sbyte*)*(int*)((nint)a + 8);
    }
    internal static unsafe void ReleaseString(DString* a)
    {
        // The buffer is freed only when the pointer is non-zero and the ownership byte at offset
        // 12 is set, so borrowed text is never passed to auf. The pointer slot is zeroed in every
        // case, which leaves the DString empty but reusable.
        uint num = (uint)*(int*)((nint)a + 8);
        if (num != 0 && *(byte*)((nint)a + 12) != 0)
        {
            auf((void*)num);
            *(sbyte*)((nint)a + 12) = 0;
        }
        *(int*)((nint)a + 8) = 0;
    }
    internal static unsafe void SetString(DString* a, sbyte* s)
    {
        // A null s leaves the DString unchanged. Otherwise the NUL scan gives the byte count, and
        // that count, without the terminator, is passed to SetFromBytes.
        if (s != null)
        {
            sbyte* ptr = s;
            if (*s != 0)
            {
                do
                {
                    ptr = (sbyte*)((nint)ptr + 1);
                }
                while (*ptr != 0);
            }
            uint num = (uint)(int)((nint)ptr - (nint)s);
            SetFromBytes(a, s, (int)num);
        }
    }
    internal static unsafe DString* AssignString(DString* a, byte c)
    {
        aib(a, (sbyte)c);
        return a;
    }
    internal static unsafe sbyte* strstr(sbyte* _Str, sbyte* _SubStr)
    {
        return avq(_Str, _SubStr);
    }
    internal static unsafe sbyte* strchr(sbyte* _Str, int _Ch)
    {
        return avr(_Str, _Ch);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SetFromWide(DString* a, char* text)
    {
        int num;
        if (text != null)
        {
            char* ptr = text;
            if (*text != 0)
            {
                do
                {
                    ptr = (char*)((nint)ptr + 2);
                }
                while (*(short*)ptr != 0);
            }
            // The byte distance is halved to count UTF-16 code units; for example, "ab" spans 4
            // bytes, which gives 2. A null text is passed on to xp together with a length of 0.
            num = (int)((nint)ptr - (nint)text >> 1);
        }
        else
        {
            num = 0;
        }
        return xp(a, text, num);
    }
    /// <summary>
    /// Behaves like SetString, except it returns the DString so calls can be chained; a null s
    /// again leaves the string as it was.
    /// </summary>
    internal static unsafe DString* AssignString(DString* a, sbyte* s)
    {
        if (s != null)
        {
            sbyte* ptr = s;
            if (*s != 0)
            {
                do
                {
                    ptr = (sbyte*)((nint)ptr + 1);
                }
                while (*ptr != 0);
            }
            uint num = (uint)(int)((nint)ptr - (nint)s);
            SetFromBytes(a, s, (int)num);
        }
        return a;
    }
    internal static unsafe int GetLength(DString* a)
    {
        return *(int*)a;
    }
    internal static unsafe int swcslen(char* s)
    {
        if (s != null)
        {
            char* ptr = s;
            if (*s != 0)
            {
                do
                {
                    ptr = (char*)((nint)ptr + 2);
                }
                while (*(short*)ptr != 0);
            }
            // Returns the length in chars, not bytes, and returns 0 for a null pointer.
            return (int)((nint)ptr - (nint)s >> 1);
        }
        return 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool _IsSpace(sbyte c)
    {
        // True only for space (32) and codes 9 through 13; bytes above 127 are negative as sbyte,
        // so they fall into the false branch.
        if (c > 32 || (c != 32 && ((c < 9 || c > 13))))
        {
            int num = 0;
            return (byte)num != 0;
        }
        int num2 = 1;
        return (byte)num2 != 0;
    }
    internal static unsafe void FreeString(DString* a)
    {
        uint num = (uint)*(int*)((nint)a + 8);
        if (num != 0 && *(byte*)((nint)a + 12) != 0)
        {
            auf((void*)num);
            *(sbyte*)((nint)a + 12) = 0;
        }
        *(int*)((nint)a + 8) = 0;
    }
    /// <summary>
    /// A DWString is laid out differently from a DString: the text pointer is at offset 0 and the
    /// length at offset 4.
    /// </summary>
    internal static unsafe char* GetWideText(DWString* a)
    {
        return (char*)*(int*)a;
    }
    internal static unsafe int GetWideLength(DWString* a)
    {
        return *(int*)((nint)a + 4);
    }
    internal static unsafe sbyte* GetCString(DString* a)
    {
        return (sbyte*)*(int*)((nint)a + 8);
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool _IsSpace([MarshalAs(UnmanagedType.U2)] char c)
    {
        if (c > 32 || (c != 32 && ((c < 9 || c > 13))))
        {
            int num = 0;
            return (byte)num != 0;
        }
        int num2 = 1;
        return (byte)num2 != 0;
    }
    internal static unsafe CLanguageAnalyzerBase* AnalyzerFromHandle(void* hAnalyzer)
    {
        CLanguageAnalyzerBase* result;
        // A handle is accepted only when the int at offset 4 equals 4660; a null handle or any
        // other value yields null, so callers must check the result before using it.
        if (hAnalyzer != null && *(int*)((nint)hAnalyzer + 4) == 4660)
        {
            result = (CLanguageAnalyzerBase*)hAnalyzer;
        }
        else
        {
            result = null;
        }
        return result;
    }
    /// <summary>
    /// Zeroes the four status ints at offsets 16 through 28, stores the analyzer pointer at offset
    /// 32, and always returns 0.
    /// </summary>
    internal static unsafe int AttachJob(CLanguageAnalyzerJobBase* a, dtsLaJob* job)
    {
        *(int*)((nint)job + 16) = 0;
        *(int*)((nint)job + 20) = 0;
        *(int*)((nint)job + 28) = 0;
        *(int*)((nint)job + 24) = 0;
        *(int*)((nint)job + 32) = (int)a;
        return 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool UpdateJobStatus(CLanguageAnalyzerJobBase* a, dtsLaJob* job)
    {
        *(int*)((nint)job + 20) = *(int*)((nint)a + 52);
        *(int*)((nint)job + 16) = *(int*)((nint)a + 48);
        *(int*)((nint)job + 28) = *(int*)((nint)a + 12);
        *(int*)((nint)job + 24) = *(int*)((nint)a + 16);
        return false;
    }
    /// <summary>
    /// Makes the same four field copies as UpdateJobStatus, without a return value.
    /// </summary>
    internal static unsafe void CopyJobStatus(CLanguageAnalyzerJobBase* a, dtsLaJob* job)
    {
        *(int*)((nint)job + 20) = *(int*)((nint)a + 52);
        *(int*)((nint)job + 16) = *(int*)((nint)a + 48);
        *(int*)((nint)job + 28) = *(int*)((nint)a + 12);
        *(int*)((nint)job + 24) = *(int*)((nint)a + 16);
    }
    /// <summary>
    /// The first 28 bytes match the interface layout that InitInterface sets up: a size of 28, then
    /// six zeroed slots. Offset 28 is the attach marker read by IsAttached, offset 36 is the
    /// library handle, and byte 40 records whether that handle should be freed.
    /// </summary>
    internal static unsafe CLanguageAnalyzerClient* InitClient(CLanguageAnalyzerClient* a)
    {
        *(int*)((nint)a + 24) = 0;
        *(int*)((nint)a + 20) = 0;
        *(int*)((nint)a + 16) = 0;
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 8) = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)a = 28;
        *(int*)((nint)a + 28) = 0;
        *(int*)((nint)a + 32) = 0;
        *(sbyte*)((nint)a + 40) = 0;
        *(int*)((nint)a + 36) = 0;
        return a;
    }
    internal static unsafe void DestroyClient(CLanguageAnalyzerClient* a)
    {
        // FreeLibrary runs only when the ownership byte is set and the handle is non-zero, and
        // both fields are cleared afterwards, so a second call does nothing.
        if (*(byte*)((nint)a + 40) != 0)
        {
            uint num = (uint)*(int*)((nint)a + 36);
            if (num != 0)
            {
                FreeLibrary((HINSTANCE__*)num);
            }
        }
        *(sbyte*)((nint)a + 40) = 0;
        *(int*)((nint)a + 36) = 0;
    }
    internal static unsafe int IsAttached(CLanguageAnalyzerClient* a)
    {
        int result;
        if (*(int*)((nint)a + 28) != 0)
        {
            result = 1;
        }
        else
        {
            result = 0;
        }
        return result;
    }
    internal static unsafe void LoadProc(uint* pProc, HINSTANCE__* hInst, sbyte* name)
    {
        *(int*)pProc = (int)GetProcAddress(hInst, name);
    }
    internal static unsafe int AttachInterface(CLanguageAnalyzerClient* a, dtsLanguageAnalyzerInterface* pLa)
    {
        // Attaching is refused with -1 when the marker at offset 28 is already non-zero or when no
        // interface is supplied.
        if (*(int*)((nint)a + 28) != 0)
        {
            return -1;
        }
        if (pLa == null)
        {
            return -1;
        }
        // Only the smaller of the two declared sizes is copied, and the size int itself is
        // included in the copy. For example, a caller size of 16 copies bytes 0..15 and leaves
        // slots 16..24 at their earlier values, which are zero after InitClient, so the
        // completeness check fails.
        int num = *(int*)a;
        int num2 = *(int*)pLa;
        int num3 = num < num2 ? num : num2;
        memmove(a, pLa, (uint)num3);
        int num4 = 0;
        if (IsInterfaceComplete((dtsLanguageAnalyzerInterface*)a) == 0)
        {
            // ~0 is -1, so the result is 0 when all five required slots are filled and -1
            // otherwise.
            num4 = ~num4;
        }
        return num4;
    }
    internal static unsafe void UnloadLibrary(CLanguageAnalyzerClient* a)
    {
        // Identical to DestroyClient: it frees only an owned, non-zero handle and then clears both
        // the handle and the flag.
        if (*(byte*)((nint)a + 40) != 0)
        {
            uint num = (uint)*(int*)((nint)a + 36);
            if (num != 0)
            {
                FreeLibrary((HINSTANCE__*)num);
            }
        }
        *(sbyte*)((nint)a + 40) = 0;
        *(int*)((nint)a + 36) = 0;
    }
    internal static unsafe dtsLaWordInfo* GetItems(WordInfoList* a)
    {
        return (dtsLaWordInfo*)*(int*)((nint)a + 8);
    }
    internal static unsafe int GetCount(WordInfoList* a)
    {
        return *(int*)((nint)a + 4);
    }
    /// <summary>
    /// WordInfoList layout: offset 0 is the capacity, 4 the count, and 8 the item buffer. Offsets
    /// 12..31 hold a 20-byte template entry, 32 is a flag that enables filling new slots with that
    /// template, and 36 holds a staged replacement buffer.
    /// </summary>
    internal static unsafe WordInfoList* InitWordInfoList(WordInfoList* a, int aSize)
    {
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)((nint)a + 8) = 0;
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 12 + 4) = 0;
        *(int*)((nint)a + 12 + 8) = 0;
        *(int*)((nint)a + 12 + 12) = 0;
        *(int*)((nint)a + 12 + 16) = 0;
        *(int*)((nint)a + 32) = 0;
        *(int*)((nint)a + 36) = 0;
        // Requests below 1 are raised to 1, so even an empty list allocates one entry; the
        // capacity is 0 at this point, so EnsureCapacity always grows.
        if (aSize < 1)
        {
            aSize = 1;
        }
        EnsureCapacity(a, aSize);
        return a;
    }
    internal static unsafe void FreeItems(WordInfoList* a)
    {
        uint num = (uint)*(int*)((nint)a + 8);
        if (num != 0)
        {
            auf((void*)num);
            *(int*)((nint)a + 8) = 0;
        }
    }
    internal static unsafe void EnsureCapacity(WordInfoList* a, int newSize)
    {
        int num = *(int*)a;
        if (newSize > num)
        {
            // Growth at least doubles the capacity. With capacity 10, a request for 11 becomes 20,
            // while a request for 50 stays 50.
            int num2 = num * 2;
            if (newSize < num2)
            {
                newSize = num2;
            }
            int v;
            // Because of the unsigned comparison, negative sizes also fail this check. Any count
            // whose byte size (count × 20) would exceed int range sends -1 to avd instead of a
            // wrapped-around small size.
            if ((uint)newSize <= 214748364u)
            {
                v = newSize * 20;
            }
            else
            {
                v = -1;
            }
            dtsLaWordInfo* ptr = (dtsLaWordInfo*)avd((uint)v);
            dtsLaWordInfo* ptr2;
            try
            {
                if (ptr != null)
                {
                    int num3 = newSize - 1;
                    if (num3 >= 0)
                    {
                        dtsLaWordInfo* ptr3 = (dtsLaWordInfo*)((nint)ptr + 8);
                        // Each new 20-byte entry is zeroed before use, so unused slots beyond the
                        // count read as empty.
                        do
                        {
                            *(int*)((nint)ptr3 - 8) = 0;
                            *(int*)((nint)ptr3 - 4) = 0;
                            *(int*)ptr3 = 0;
                            *(int*)((nint)ptr3 + 4) = 0;
                            *(int*)((nint)ptr3 + 8) = 0;
                            ptr3 = (dtsLaWordInfo*)((nint)ptr3 + 20);
                            num3--;
                        }
                        while (num3 >= 0);
                    }
                    ptr2 = ptr;
                }
                else
                {
                    ptr2 = null;
                }
            }
            catch
            {
                // If initialization throws, the fresh buffer is released before rethrowing, which
                // leaves the list's existing buffer and capacity untouched.
                auf(ptr);
                throw;
            }
            *(int*)((nint)a + 36) = (int)ptr2;
            // When the template flag is set, slots from the current count up to the new capacity
            // receive copies of the template at offset 12. These slots do not overlap the old
            // items copied afterwards, so the order of the two passes does not matter.
            if (*(int*)((nint)a + 32) != 0)
            {
                int num4 = *(int*)((nint)a + 4);
                if (num4 < newSize)
                {
                    dtsLaWordInfo* ptr4 = (dtsLaWordInfo*)((nint)a + 12);
                    int num5 = num4 * 20;
                    uint num6 = (uint)(newSize - num4);
                    do
                    {
                        dtsLaWordInfo* ptr5 = (dtsLaWordInfo*)(*(int*)((nint)a + 36) + num5);
                        *(int*)ptr5 = *(int*)ptr4;
                        *(int*)((nint)ptr5 + 4) = *(int*)((nint)ptr4 + 4);
                        *(int*)((nint)ptr5 + 8) = *(int*)((nint)ptr4 + 8);
                        *(int*)((nint)ptr5 + 12) = *(int*)((nint)ptr4 + 12);
                        *(int*)((nint)ptr5 + 16) = *(int*)((nint)ptr4 + 16);
                        num5 += 20;
                        num6--;
                    }
                    while (num6 > 0);
                }
            }
            int num7 = 0;
            // Copies the existing entries, count × 20 bytes in total, from the old buffer into the
            // new one; the count itself does not change.
            if (0 < *(int*)((nint)a + 4))
            {
                int num8 = 0;
                do
                {
                    dtsLaWordInfo* ptr10 = (dtsLaWordInfo*)(*(int*)((nint)a + 8) + num8);
                    dtsLaWordInfo* ptr13 = (dtsLaWordInfo*)(*(int*)((nint)a + 36) + num8);
                    *(int*)ptr13 = *(int*)ptr10;
                    *(int*)((nint)ptr13 + 4) = *(int*)((nint)ptr10 + 4);
                    *(int*)((nint)ptr13 + 8) = *(int*)((nint)ptr10 + 8);
                    *(int*)((nint)ptr13 + 12) = *(int*)((nint)ptr10 + 12);
                    *(int*)((nint)ptr13 + 16) = *(int*)((nint)ptr10 + 16);
                    num7++;
                    num8 += 20;
                }
                while (num7 < *(int*)((nint)a + 4));
            }
            // The old buffer is freed before the new one is installed, the staging slot is
            // cleared, and only then is the capacity raised, which is the same swap that
            // CommitNewBuffer performs.
            uint num10 = (uint)(*(int*)((nint)a + 8));
            if (num10 != 0)
            {
                auf((void*)num10);
                *(int*)((nint)a + 8) = 0;
            }
            *(int*)((nint)a + 8) = *(int*)((nint)a + 36);
            *(int*)((nint)a + 36) = 0;
            *(int*)a = newSize;
        }
    }
    /// <summary>
    /// Pairs with SetNewBuffer: the buffer staged at offset 36 replaces the current items and aSize
    /// becomes the capacity. The count is not changed, so it must already fit in aSize.
    /// </summary>
    internal static unsafe void CommitNewBuffer(WordInfoList* a, int aSize)
    {
        uint num = (uint)*(int*)((nint)a + 8);
        if (num != 0)
        {
            auf((void*)num);
            *(int*)((nint)a + 8) = 0;
        }
        *(int*)((nint)a + 8) = *(int*)((nint)a + 36);
        *(int*)((nint)a + 36) = 0;
        *(int*)a = aSize;
    }
    internal static unsafe void SetNewBuffer(WordInfoList* a, dtsLaWordInfo* t)
    {
        *(int*)((nint)a + 36) = (int)t;
    }
    /// <summary>
    /// A field-by-field copy of the five ints of a 20-byte dtsLaWordInfo; it returns the
    /// destination.
    /// </summary>
    internal static unsafe dtsLaWordInfo* CopyWordInfo(dtsLaWordInfo* a, dtsLaWordInfo* other)
    {
        dtsLaWordInfo* ptr3;
        dtsLaWordInfo* ptr2;
        dtsLaWordInfo* ptr;
        dtsLaWordInfo* ptr4 = (dtsLaWordInfo*)((nint)((nint)a + 4));
        dtsLaWordInfo* ptr5 = (dtsLaWordInfo*)((nint)((nint)other + 4));
        dtsLaWordInfo* ptr6 = (dtsLaWordInfo*)((nint)other + 8);
        dtsLaWordInfo* ptr7 = (dtsLaWordInfo*)((nint)a + 8);
        *(int*)a = *(int*)other;
        *(int*)ptr4 = *(int*)ptr5;
        ptr = (dtsLaWordInfo*)((nint)((nint)other + 12));
        ptr2 = (dtsLaWordInfo*)((nint)((nint)a + 12));
        *(int*)ptr7 = *(int*)ptr6;
        ptr3 = (dtsLaWordInfo*)((nint)((nint)other + 16));
        *(int*)ptr2 = *(int*)ptr;
        *(int*)((nint)((nint)a + 16)) = *(int*)ptr3;
        return a;
    }
    internal static unsafe dtsLaWordInfo* ClearWordInfo(dtsLaWordInfo* a)
    {
        dtsLaWordInfo* ptr = (dtsLaWordInfo*)((nint)((nint)a + 4));
        dtsLaWordInfo* ptr2 = (dtsLaWordInfo*)((nint)a + 8);
        *(int*)a = 0;
        *(int*)ptr = 0;
        *(int*)ptr2 = 0;
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 16) = 0;
        return a;
    }
    internal static unsafe void CopyInterface(dtsLanguageAnalyzerInterface* a, dtsLanguageAnalyzerInterface* other)
    {
        // As in AttachInterface, only min(destination size, source size) bytes move, and the
        // destination's size field takes the source's value.
        int num = *(int*)a;
        int num2 = *(int*)other;
        int num3 = num < num2 ? num : num2;
        memmove(a, other, (uint)num3);
    }
    internal static unsafe int IsInterfaceComplete(dtsLanguageAnalyzerInterface* a)
    {
        // All five slots from offset 8 to 24 must be non-zero; the slot at offset 4 is not
        // checked.
        if (*(int*)((nint)a + 24) != 0 && *(int*)((nint)a + 20) != 0 && *(int*)((nint)a + 16) != 0 && *(int*)((nint)a + 12) != 0 && *(int*)((nint)a + 8) != 0)
        {
            return 1;
        }
        return 0;
    }
    internal static unsafe dtsLanguageAnalyzerInterface* InitInterface(dtsLanguageAnalyzerInterface* a)
    {
        *(int*)((nint)a + 24) = 0;
        *(int*)((nint)a + 20) = 0;
        *(int*)((nint)a + 16) = 0;
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 8) = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)a = 28;
        return a;
    }
    /// <summary>
    /// Does the same as InitInterface but returns nothing; the size field is restored to 28 as
    /// well.
    /// </summary>
    internal static unsafe void ResetInterface(dtsLanguageAnalyzerInterface* a)
    {
        *(int*)((nint)a + 24) = 0;
        *(int*)((nint)a + 20) = 0;
        *(int*)((nint)a + 16) = 0;
        *(int*)((nint)a + 12) = 0;
        *(int*)((nint)a + 8) = 0;
        *(int*)((nint)a + 4) = 0;
        *(int*)a = 28;
    }
    internal static unsafe void ClearList(WordInfoList* a)
    {
        // Frees the items and zeroes both capacity and count. The template entry and its flag are
        // kept, so a later EnsureCapacity can fill slots from them again.
        uint num = (uint)*(int*)((nint)a + 8);
        if (num != 0)
        {
            auf((void*)num);
            *(int*)((nint)a + 8) = 0;
        }
        *(int*)a = 0;
        *(int*)((nint)a + 4) = 0;
    }
    /// <summary>
    /// len counts the terminator. With len 4 and t "hello", the copy stops after "hel" and then
    /// writes a NUL, so s gets 3 chars.
    /// </summary>
    internal static unsafe void CopyString(sbyte* s, sbyte* t, int len)
    {
        if (t != null)
        {
            if (s != null)
            {
                sbyte b = *t;
                if (b != 0)
                {
                    do
                    {
                        int num = len;
                        len--;
                        if (num <= 1)
                        {
                            break;
                        }
                        *s = b;
                        s = (sbyte*)((nint)s + 1);
                        t = (sbyte*)((nint)t + 1);
                        b = *t;
                    }
                    while (b != 0);
                }
                *s = 0;
            }
            return;
        }
        // A null source empties the destination only when it exists and len is positive.
        if (s != null && len > 0)
        {
            *s = 0;
        }
    }
    internal static unsafe void ReportError(dtsJobBase* a, int code, sbyte* msg, sbyte* arg1, sbyte* arg2)
    {
        // An absent or empty message is replaced by the text that ani gives for the code.
        if (msg == null || *msg == 0)
        {
            msg = ani(code);
        }
        // The report is forwarded through amb only when the value at offset 16 of the job is
        // non-zero; otherwise nothing happens.
        uint num = (uint)*(int*)((nint)a + 16);
        if (num != 0)
        {
            amb(num, code, msg, arg1, arg2);
        }
    }
    internal static unsafe dtsFileSpec* CopyFileSpec(dtsFileSpec* a, dtsFileSpec* other)
    {
        // Always copies a fixed 1568 bytes, with no size field involved.
        memmove(a, other, 1568u);
        return a;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FileDateEquals(dtsFileDate* a, dtsFileDate* other)
    {
        bool result;
        // Equal only when the ushort at offset 0 and the single bytes at offsets 2 through 6 all
        // match.
        if (*(sbyte*)((nint)a + 3) == *(sbyte*)((nint)other + 3) && *(sbyte*)((nint)a + 2) == *(sbyte*)((nint)other + 2) && *(ushort*)a == *(ushort*)other && *(sbyte*)((nint)a + 4) == *(sbyte*)((nint)other + 4) && *(sbyte*)((nint)a + 5) == *(sbyte*)((nint)other + 5) && *(sbyte*)((nint)a + 6) == *(sbyte*)((nint)other + 6))
        {
            int num = 1;
            result = (byte)num != 0;
        }
        else
        {
            int num = 0;
            result = (byte)num != 0;
        }
        return result;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FileDateNotEquals(dtsFileDate* a, dtsFileDate* other)
    {
        int num = !FileDateEquals(a, other) ? 1 : 0;
        return (byte)num != 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FileDateGreater(dtsFileDate* a, dtsFileDate* other)
    {
        // The comparison is lexicographic: the ushort at offset 0 is compared first, then the
        // bytes at offsets 2, 3, 4, 5 and 6, and the first field that differs decides. Fully equal
        // values return false.
        ushort num = *(ushort*)a;
        ushort num2 = *(ushort*)other;
        if (num != num2)
        {
            int num3 = num > num2 ? 1 : 0;
            return (byte)num3 != 0;
        }
        sbyte b = *(sbyte*)((nint)a + 2);
        sbyte b2 = *(sbyte*)((nint)other + 2);
        if (b != b2)
        {
            int num3 = b > b2 ? 1 : 0;
            return (byte)num3 != 0;
        }
        sbyte b3 = *(sbyte*)((nint)a + 3);
        sbyte b4 = *(sbyte*)((nint)other + 3);
        if (b3 != b4)
        {
            int num3 = b3 > b4 ? 1 : 0;
            return (byte)num3 != 0;
        }
        sbyte b5 = *(sbyte*)((nint)a + 4);
        sbyte b6 = *(sbyte*)((nint)other + 4);
        if (b5 != b6)
        {
            int num3 = b5 > b6 ? 1 : 0;
            return (byte)num3 != 0;
        }
        sbyte b7 = *(sbyte*)((nint)a + 5);
        sbyte b8 = *(sbyte*)((nint)other + 5);
        if (b7 != b8)
        {
            int num3 = b7 > b8 ? 1 : 0;
            return (byte)num3 != 0;
        }
        sbyte b9 = *(sbyte*)((nint)a + 6);
        sbyte b10 = *(sbyte*)((nint)other + 6);
        if (b9 != b10)
        {
            int num3 = b9 > b10 ? 1 : 0;
            return (byte)num3 != 0;
        }
        return false;
    }
    internal static unsafe dtsIndexJob* CopyIndexJob(dtsIndexJob* a, dtsIndexJob* other)
    {
        int num = *(int*)a;
        // A size field of 0 is treated as the full 2752 bytes. The copy covers the smaller of the
        // two sizes, and afterwards the destination gets its original size int back, even when
        // that was 0.
        int num2 = num != 0 ? num : 2752;
        int num3 = *(int*)other;
        int num4 = num3 != 0 ? num3 : 2752;
        int num5 = num2 < num4 ? num2 : num4;
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
        return a;
    }
    internal static unsafe dtsSearchJob* CopySearchJob(dtsSearchJob* a, dtsSearchJob* other)
    {
        int num = *(int*)a;
        // Same rule as CopyIndexJob with a default of 3246 bytes: the smaller size is copied, and
        // the destination's own size field is restored afterwards.
        int num2 = num != 0 ? num : 3246;
        int num3 = *(int*)other;
        int num4 = num3 != 0 ? num3 : 3246;
        int num5 = num2 < num4 ? num2 : num4;
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
        return a;
    }
    internal static unsafe void Clamp(int* val, int lowBound, int highBound)
    {
        // The low bound is applied first and the high bound second, so if lowBound is greater than
        // highBound the result is highBound.
        if (*val < lowBound)
        {
            *val = lowBound;
        }
        if (*val > highBound)
        {
            *val = highBound;
        }
    }
    internal static unsafe void ValidateOptions(dtsOptions* a)
    {
        // Each option field is clamped to inclusive bounds. Offset 1808 is clamped to 16..262136,
        // 1812 to 4..8192, 5932 to 1..32, 1816 to 4..2048, 2332 to 4..128, and 6728 to
        // 1024..20971520.
        int num = *(int*)((nint)a + 1808);
        if (num < 16)
        {
            *(int*)((nint)a + 1808) = 16;
        }
        else if (num > 262136)
        {
            *(int*)((nint)a + 1808) = 262136;
        }
        int num2 = *(int*)((nint)a + 1812);
        if (num2 < 4)
        {
            *(int*)((nint)a + 1812) = 4;
        }
        else if (num2 > 8192)
        {
            *(int*)((nint)a + 1812) = 8192;
        }
        int num3 = *(int*)((nint)a + 5932);
        if (num3 < 1)
        {
            *(int*)((nint)a + 5932) = 1;
        }
        else if (num3 > 32)
        {
            *(int*)((nint)a + 5932) = 32;
        }
        int num4 = *(int*)((nint)a + 1816);
        if (num4 < 4)
        {
            *(int*)((nint)a + 1816) = 4;
        }
        else if (num4 > 2048)
        {
            *(int*)((nint)a + 1816) = 2048;
        }
        int num5 = *(int*)((nint)a + 2332);
        if (num5 < 4)
        {
            *(int*)((nint)a + 2332) = 4;
        }
        else if (num5 > 128)
        {
            *(int*)((nint)a + 2332) = 128;
        }
        int num6 = *(int*)((nint)a + 6728);
        if (num6 < 1024)
        {
            *(int*)((nint)a + 6728) = 1024;
        }
        else if (num6 > 20971520)
        {
            *(int*)((nint)a + 6728) = 20971520;
        }
        dtsOptions* ptr = (dtsOptions*)((nint)((nint)a + 6740));
        // The field at offset 6740 is clamped only when it is non-zero, so 0 stays 0. For example,
        // 2 becomes 3 and 2000 becomes 1024.
        if (*(int*)ptr != 0)
        {
            int* ptr2 = (int*)ptr;
            int num7 = *ptr2;
            if (num7 < 3)
            {
                *ptr2 = 3;
            }
            else if (num7 > 1024)
            {
                *ptr2 = 1024;
            }
        }
    }
    internal static unsafe void CopyOptions(dtsOptions* a, dtsOptions* other)
    {
        int num = *(int*)a;
        // Uses the same size-negotiated copy as the job copies, with a default of 6988 bytes, and
        // the destination keeps its own size field.
        int num2 = num != 0 ? num : 6988;
        int num3 = *(int*)other;
        int num4 = num3 != 0 ? num3 : 6988;
        int num5 = num2 < num4 ? num2 : num4;
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
    }
}
