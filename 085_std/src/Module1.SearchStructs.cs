/*
 * Low-level helpers that work on raw search-engine structs through byte offsets, treating each as
 * a fixed layout rather than through typed fields. The options, file-table, search-item,
 * error-info and copy routines all read a leading int as the struct's size and use it to bound
 * comparisons and copies. File tables own two buffers that the table routines obtain with avd and
 * hand back to auf. The display-name helpers pick between a path-derived name and a title string
 * according to a type code and two caller flags. The word-break helpers rely on rm and rl being
 * set by SetLanguageParams before CreateAnalyzerJob runs.
 */
#define TRACE

using System;
using System.Diagnostics;

internal partial class Module1
{
    /// <summary>
    /// Compares two options blocks, first by the size in the leading int, then by raw bytes, then
    /// field by field. The field pass compares NUL-terminated buffers only up to their terminator
    /// and skips some ranges, such as 5936–5947, so two blocks can be equal even when their bytes
    /// differ.
    /// </summary>
    internal static unsafe bool OptionsEqual(dtsOptions* a, dtsOptions* other)
    {
        // Different sizes end the comparison at once; every later offset is read only after this
        // check.
        if (*(int*)a != *(int*)other)
        {
            return false;
        }
        // Fast path: if the first size bytes match exactly, nothing else needs checking. If they
        // differ only in bytes after a string terminator, the checks below still return true.
        if (BytesEqual((byte*)a, (byte*)other, (uint)(*(int*)a)))
        {
            return true;
        }
        if (*(int*)((byte*)a + 4) != *(int*)((byte*)other + 4))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 8, (byte*)other + 8))
        {
            return false;
        }
        if (*(int*)((byte*)a + 264) != *(int*)((byte*)other + 264))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 268, (byte*)other + 268))
        {
            return false;
        }
        if (*(int*)((byte*)a + 780) != *(int*)((byte*)other + 780))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 784, (byte*)other + 784))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 1296, (byte*)other + 1296))
        {
            return false;
        }
        if (*(int*)((byte*)a + 1808) != *(int*)((byte*)other + 1808))
        {
            return false;
        }
        if (*(int*)((byte*)a + 1812) != *(int*)((byte*)other + 1812))
        {
            return false;
        }
        if (*(int*)((byte*)a + 1816) != *(int*)((byte*)other + 1816))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 1820, (byte*)other + 1820))
        {
            return false;
        }
        if (*(int*)((byte*)a + 2332) != *(int*)((byte*)other + 2332))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 2336, (byte*)other + 2336))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 2848, (byte*)other + 2848))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 3360, (byte*)other + 3360))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 3880, (byte*)other + 3880))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 4392, (byte*)other + 4392))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 4904, (byte*)other + 4904))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 5416, (byte*)other + 5416))
        {
            return false;
        }
        if (*(int*)((byte*)a + 5928) != *(int*)((byte*)other + 5928))
        {
            return false;
        }
        if (*(int*)((byte*)a + 5932) != *(int*)((byte*)other + 5932))
        {
            return false;
        }
        if (!CStringsEqual((byte*)a + 5948, (byte*)other + 5948))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6460) != *(sbyte*)((byte*)other + 6460))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6461) != *(sbyte*)((byte*)other + 6461))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6462) != *(sbyte*)((byte*)other + 6462))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6463) != *(sbyte*)((byte*)other + 6463))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6464) != *(sbyte*)((byte*)other + 6464))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6465) != *(sbyte*)((byte*)other + 6465))
        {
            return false;
        }
        if (*(sbyte*)((byte*)a + 6466) != *(sbyte*)((byte*)other + 6466))
        {
            return false;
        }
        if (*(int*)((byte*)a + 6468) != *(int*)((byte*)other + 6468))
        {
            return false;
        }
        // This region is compared byte for byte over all 256 bytes, not as a terminated string.
        if (!BytesEqual((byte*)a + 6472, (byte*)other + 6472, 256u))
        {
            return false;
        }
        if (*(int*)((byte*)a + 6728) != *(int*)((byte*)other + 6728))
        {
            return false;
        }
        if (*(int*)((byte*)a + 6732) != *(int*)((byte*)other + 6732))
        {
            return false;
        }
        if (*(int*)((byte*)a + 6740) != *(int*)((byte*)other + 6740))
        {
            return false;
        }
        return *(int*)((byte*)a + 6748) == *(int*)((byte*)other + 6748);
    }

    /// <summary>
    /// Compares exactly count bytes and stops at the first mismatch; a count of zero returns true.
    /// </summary>
    private static unsafe bool BytesEqual(byte* a, byte* b, uint count)
    {
        for (uint i = 0; i < count; i++)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Compares case-sensitively until the bytes differ or both reach the same terminator. Bytes
    /// after the terminator are never read, so "ab\0x" and "ab\0y" compare equal.
    /// </summary>
    private static unsafe bool CStringsEqual(byte* a, byte* b)
    {
        while (*a == *b)
        {
            if (*a == 0)
            {
                return true;
            }
            a++;
            b++;
        }
        return false;
    }

    /// <summary>
    /// All four fields are zeroed first because ResizeFileTable hands any nonzero pointer at
    /// offsets 0 and 4 to auf. Without this, uninitialized memory would be passed there.
    /// </summary>
    internal static unsafe dtsRetrievedFileTable* InitFileTable(dtsRetrievedFileTable* a, int aMaxCount)
    {
        *(int*)a = 0;
        *(int*)((byte*)a + 4) = 0;
        *(int*)((byte*)a + 8) = 0;
        *(int*)((byte*)a + 12) = 0;
        ResizeFileTable(a, aMaxCount);
        return a;
    }

    /// <summary>
    /// Takes the value at offset 12 and the capacity at offset 8 from other, then resizes a to that
    /// capacity. It copies capacity × 795 bytes of records and capacity × 4 bytes of the second
    /// array. For example, a capacity of 3 copies 2385 and 12 bytes.
    /// </summary>
    internal static unsafe void CopyFileTable(dtsRetrievedFileTable* a, dtsRetrievedFileTable* other)
    {
        *(int*)((byte*)a + 12) = *(int*)((byte*)other + 12);
        // The resize discards a's current buffers before copying, so any existing contents of a
        // are lost even when the capacities already match.
        ResizeFileTable(a, *(int*)((byte*)other + 8));
        memmove((void*)(*(int*)a), (void*)(*(int*)other), (uint)(*(int*)((byte*)other + 8) * 795));
        memmove((void*)(*(int*)((byte*)a + 4)), (void*)(*(int*)((byte*)other + 4)), (uint)(*(int*)((byte*)other + 8) << 2));
    }

    /// <summary>
    /// Replaces both buffers rather than growing them, so existing records are not kept. A size of
    /// zero leaves both pointers zero and sets capacity to zero.
    /// </summary>
    internal static unsafe void ResizeFileTable(dtsRetrievedFileTable* a, int aMaxSize)
    {
        uint num = (uint)(*(int*)a);
        if (num != 0)
        {
            auf(num);
            *(int*)a = 0;
        }
        uint num2 = (uint)(*(int*)((byte*)a + 4));
        if (num2 != 0)
        {
            auf(num2);
            *(int*)((byte*)a + 4) = 0;
        }
        if (aMaxSize != 0)
        {
            // 795 bytes per record. The bound 5402474 is the largest count whose product still
            // fits in a uint. Larger or negative sizes become -1, which is uint.MaxValue when
            // cast, so the request is not allowed to wrap. For example, 10 records request 7950
            // bytes.
            int num3 = (((uint)aMaxSize <= 5402474u) ? (aMaxSize * 795) : (-1));
            dtsRetrievedFile* ptr;
            dtsRetrievedFile* obj = (dtsRetrievedFile*)avd((uint)num3);
            bool flag = false;
            // If anything inside this block throws before flag is set, the finally passes the new
            // block to auf so it is not left dangling.
            try
            {
                if (obj != null)
                {
                    int num4 = aMaxSize - 1;
                    if (num4 >= 0)
                    {
                        // Each record has its first seven bytes cleared, the same bytes
                        // ResetFileRecord clears. ptr2 starts at offset 3, so the writes at -3
                        // through +3 cover bytes 0–6, and the pointer then advances one 795-byte
                        // record.
                        byte* ptr2 = (byte*)obj + 3;
                        do
                        {
                            *(short*)(ptr2 - 3) = 0;
                            *(ptr2 - 1) = 0;
                            *ptr2 = 0;
                            *(ptr2 + 1) = 0;
                            *(ptr2 + 2) = 0;
                            *(ptr2 + 3) = 0;
                            ptr2 += 795;
                        }
                        while (--num4 >= 0);
                    }
                    // When avd returns null the record pointer is stored as null, but the capacity
                    // is still set to aMaxSize below.
                    ptr = obj;
                    flag = true;
                }
                else
                {
                    ptr = null;
                    flag = true;
                }
            }
            finally
            {
                if (!flag)
                {
                    auf((void*)obj);
                }
            }
            *(int*)a = (int)ptr;
            // Second array uses 4 bytes per entry, with overflow clamped to uint.MaxValue the same
            // way. For example, 10 entries request 40 bytes.
            uint num5 = (((uint)aMaxSize <= 1073741823u) ? ((uint)(aMaxSize << 2)) : uint.MaxValue);
            *(int*)((byte*)a + 4) = (int)avd(num5);
        }
        *(int*)((byte*)a + 8) = aMaxSize;
    }

    /// <summary>
    /// Clears the same seven leading bytes that ResizeFileTable clears in each new record; the
    /// other bytes of the record are untouched.
    /// </summary>
    internal static unsafe dtsRetrievedFile* ResetFileRecord(dtsRetrievedFile* a)
    {
        *(short*)a = 0;
        *((byte*)a + 2) = 0;
        *((byte*)a + 3) = 0;
        *((byte*)a + 4) = 0;
        *((byte*)a + 5) = 0;
        *((byte*)a + 6) = 0;
        return a;
    }

    /// <summary>
    /// Like the release half of ResizeFileTable, but leaves offset 12 as it was and sets capacity
    /// to zero. Calling it twice is harmless because each pointer is zeroed after being passed to
    /// auf.
    /// </summary>
    internal static unsafe void ReleaseFileTable(dtsRetrievedFileTable* a)
    {
        uint num = (uint)(*(int*)a);
        if (num != 0)
        {
            auf(num);
            *(int*)a = 0;
        }
        uint num2 = (uint)(*(int*)((byte*)a + 4));
        if (num2 != 0)
        {
            auf(num2);
            *(int*)((byte*)a + 4) = 0;
        }
        *(int*)((byte*)a + 8) = 0;
    }

    /// <summary>
    /// Clears only offset 12. Buffers and capacity stay, so the table can be refilled without
    /// reallocating.
    /// </summary>
    internal static unsafe void ResetFileTableCount(dtsRetrievedFileTable* a)
    {
        *(int*)((byte*)a + 12) = 0;
    }

    /// <summary>
    /// Passes the pointer at offset 40 to auf without a null check, then zeroes both it and offset
    /// 44.
    /// </summary>
    internal static unsafe void ReleaseMapHits(dtsMapHitsJob* a)
    {
        auf(*(int*)((byte*)a + 40));
        *(int*)((byte*)a + 40) = 0;
        *(int*)((byte*)a + 44) = 0;
    }

    /// <summary>
    /// Clears the fields that GetErrorCode and HasErrorInfo read, leaving the pointers at 8–24
    /// alone.
    /// </summary>
    internal static unsafe void ResetErrorInfo(dtsErrorInfo* a)
    {
        *(int*)((byte*)a + 36) = 0;
        *(int*)((byte*)a + 40) = 0;
        *(int*)((byte*)a + 44) = 0;
    }

    /// <summary>
    /// Passes the five pointers at offsets 8 through 24 to auf; the fields keep their values
    /// afterward.
    /// </summary>
    internal static unsafe void ReleaseErrorInfo(dtsErrorInfo* a)
    {
        auf(*(int*)((byte*)a + 8));
        auf(*(int*)((byte*)a + 12));
        auf(*(int*)((byte*)a + 16));
        auf(*(int*)((byte*)a + 20));
        auf(*(int*)((byte*)a + 24));
    }

    /// <summary>
    /// Reports only whether offset 44 is nonzero, as 1 or 0; the code at offset 36 is not
    /// consulted.
    /// </summary>
    internal static unsafe int HasErrorInfo(dtsErrorInfo* a)
    {
        return (*(int*)((byte*)a + 44) != 0) ? 1 : 0;
    }

    internal static unsafe int GetErrorCode(dtsErrorInfo* a)
    {
        return *(int*)((byte*)a + 36);
    }

    /// <summary>
    /// Copies the smaller of the two declared sizes, with a size of zero read as 190, then puts
    /// back dest's own size header. For example, dest 0 and source 120 copies 120 bytes, and dest
    /// keeps its 0. The same pattern is used by every Copy routine below that reads a size header.
    /// </summary>
    internal static unsafe void CopySearchResultsItem(dtsSearchResultsItem* a, dtsSearchResultsItem* other)
    {
        int num = *(int*)a;
        int num2 = ((num != 0) ? num : 190);
        int num3 = *(int*)other;
        int num4 = ((num3 != 0) ? num3 : 190);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        // The header is saved first because memmove overwrites it with the source's size.
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
    }

    /// <summary>
    /// Returns 1 for null, empty or all-whitespace text, else 0. Only the first character is
    /// range-checked. Any first byte above 32 or negative returns 0 at once; later bytes are tested
    /// only with isspace. For example, " \t" gives 1 and " a" gives 0.
    /// </summary>
    internal static unsafe int IsBlankString(sbyte* p)
    {
        if (p != null)
        {
            sbyte b = *p;
            if (b != 0)
            {
                if (b <= 32 && b >= 0)
                {
                    do
                    {
                        if (isspace(b) == 0)
                        {
                            return 0;
                        }
                        b = *(++p);
                    }
                    while (b != 0);
                    return 1;
                }
                return 0;
            }
        }
        return 1;
    }

    /// <summary>
    /// Returns a pointer into fn just past the last '/' or '\\', or fn itself when there is none. A
    /// path ending in a separator yields a pointer to its terminator, that is, an empty name. Null
    /// or empty input returns null.
    /// </summary>
    internal static unsafe sbyte* GetFileNameFromPath(sbyte* fn)
    {
        if (fn != null && *fn != 0)
        {
            sbyte* ptr = fn;
            do
            {
                ptr++;
            }
            while (*ptr != 0);
            // num is the index of the last character. A one-character string is returned as is,
            // even if that character is a separator.
            uint num = (uint)(ptr - fn) - 1u;
            if (num == 0)
            {
                return fn;
            }
            for (int num2 = (int)num; num2 >= 0; num2--)
            {
                sbyte b = fn[num2];
                if (b == 47 || b == 92)
                {
                    return fn + num2 + 1;
                }
            }
            return fn;
        }
        return null;
    }

    /// <summary>
    /// Starts from the file part of the path at offset 8. If that part contains both character 62
    /// and character 124, only the text after the last 124 is kept. The string at offset 12
    /// replaces it when it is not blank and differs, ignoring case, from the full offset-8 string.
    /// </summary>
    internal static unsafe sbyte* GetDisplayName(dtsSearchResultsItem* a, int fPdfUseTitleAsName, int fHtmlUseTitleAsName)
    {
        sbyte* fn = (sbyte*)(*(int*)((byte*)a + 8));
        sbyte* ptr = GetFileNameFromPath(fn);
        // A null or empty path returns the offset-8 pointer unchanged rather than a derived name.
        if (ptr == null)
        {
            return fn;
        }
        if (avr(ptr, 62) != null && avr(ptr, 124) != null)
        {
            ptr = (sbyte*)((nint)strrchr(ptr, 124) + 1);
        }
        // num is 1 only when the offset-12 text is usable as a name. Text that matches the path
        // ignoring case counts as unusable, so the name is not just the path again.
        int num = ((IsBlankString((sbyte*)(*(int*)((byte*)a + 12))) == 0 && _stricmp((sbyte*)(*(int*)((byte*)a + 12)), (sbyte*)(*(int*)((byte*)a + 8))) != 0) ? 1 : 0);
        int num2 = *(int*)((byte*)a + 67);
        // Types 227 and 226 use the offset-12 text only when their caller flag is set; every other
        // type uses it whenever num is 1.
        if (num2 == 227)
        {
            if (fPdfUseTitleAsName != 0 && num != 0)
            {
                ptr = (sbyte*)(*(int*)((byte*)a + 12));
            }
        }
        else if (num2 == 226)
        {
            if (fHtmlUseTitleAsName != 0 && num != 0)
            {
                ptr = (sbyte*)(*(int*)((byte*)a + 12));
            }
        }
        else if (num != 0)
        {
            ptr = (sbyte*)(*(int*)((byte*)a + 12));
        }
        return ptr;
    }

    /// <summary>
    /// Falls back to the offset-16 string. For types 227 and 226 with their flag off, the nonblank
    /// offset-12 text becomes the alternate name, which is the text GetDisplayName did not use.
    /// Unlike GetDisplayName, it does not skip text that equals the path.
    /// </summary>
    internal static unsafe sbyte* GetAltName(dtsSearchResultsItem* a, int fPdfUseTitleAsName, int fHtmlUseTitleAsName)
    {
        sbyte* result = (sbyte*)(*(int*)((byte*)a + 16));
        if (*(int*)((byte*)a + 67) == 227 && fPdfUseTitleAsName == 0 && IsBlankString((sbyte*)(*(int*)((byte*)a + 12))) == 0)
        {
            result = (sbyte*)(*(int*)((byte*)a + 12));
        }
        if (*(int*)((byte*)a + 67) == 226 && fHtmlUseTitleAsName == 0 && IsBlankString((sbyte*)(*(int*)((byte*)a + 12))) == 0)
        {
            result = (sbyte*)(*(int*)((byte*)a + 12));
        }
        return result;
    }

    /// <summary>
    /// A type code of 212 whose offset-8 string contains character 124 is reported as 232 before
    /// the code is passed to ams.
    /// </summary>
    internal static unsafe sbyte* GetFileTypeName(dtsSearchResultsItem* a)
    {
        int num = *(int*)((byte*)a + 67);
        if (num == 212 && avr((sbyte*)(*(int*)((byte*)a + 8)), 124) != null)
        {
            num = 232;
        }
        return ams(num);
    }

    /// <summary>
    /// Copies a fixed 32 bytes; there is no size header for this struct.
    /// </summary>
    internal static unsafe dtsFileMapEntry* CopyFileMapEntry(dtsFileMapEntry* a, dtsFileMapEntry* other)
    {
        memmove(a, other, 32u);
        return a;
    }

    /// <summary>
    /// Equality looks only at the first int, so entries differing in their other 28 bytes still
    /// compare equal.
    /// </summary>
    internal static unsafe int FileMapEntryEquals(dtsFileMapEntry* a, dtsFileMapEntry* other)
    {
        return (*(int*)a == *(int*)other) ? 1 : 0;
    }

    /// <summary>
    /// Same 32-byte copy as CopyFileMapEntry, under a second name.
    /// </summary>
    internal static unsafe dtsFileMapEntry* AssignFileMapEntry(dtsFileMapEntry* a, dtsFileMapEntry* other)
    {
        memmove(a, other, 32u);
        return a;
    }

    /// <summary>
    /// Uses the size-header copy with 132 as the default size for a zero header.
    /// </summary>
    internal static unsafe void CopyOutputInfo(dtsOutputInfo* a, dtsOutputInfo* other)
    {
        int num = *(int*)a;
        int num2 = ((num != 0) ? num : 132);
        int num3 = *(int*)other;
        int num4 = ((num3 != 0) ? num3 : 132);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
    }

    /// <summary>
    /// Uses the size-header copy with 152 as the default size for a zero header.
    /// </summary>
    internal static unsafe void CopySearchReportJob(dtsSearchReportJob* a, dtsSearchReportJob* other)
    {
        int num = *(int*)a;
        int num2 = ((num != 0) ? num : 152);
        int num3 = *(int*)other;
        int num4 = ((num3 != 0) ? num3 : 152);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
    }

    /// <summary>
    /// Uses the size-header copy with 368 as the default size for a zero header.
    /// </summary>
    internal static unsafe void CopyCrashHandlerInfo(dtsCrashHandlerInfo* a, dtsCrashHandlerInfo* other)
    {
        int num = *(int*)a;
        int num2 = ((num != 0) ? num : 368);
        int num3 = *(int*)other;
        int num4 = ((num3 != 0) ? num3 : 368);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(a, other, (uint)num5);
        *(int*)a = num6;
    }

    /// <summary>
    /// Same clamped copy, with the default size for a zero header supplied by the caller. For
    /// example, dest 0, source 0 and defaultSize 40 copies 40 bytes and leaves dest's header at 0.
    /// </summary>
    internal static unsafe void CopyIndexJob(dtsIndexJob* dest, dtsIndexJob* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Clamped size-header copy with a caller-supplied default, as in CopyIndexJob.
    /// </summary>
    internal static unsafe void CopySearchJob(dtsSearchJob* dest, dtsSearchJob* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Clamped size-header copy with a caller-supplied default; OptionsEqual relies on the same
    /// leading size.
    /// </summary>
    internal static unsafe void CopyOptions(dtsOptions* dest, dtsOptions* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Same as CopySearchResultsItem except that the default size comes from the caller instead of
    /// being 190.
    /// </summary>
    internal static unsafe void CopySearchResultsItemWithDefault(dtsSearchResultsItem* dest, dtsSearchResultsItem* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Same as CopyOutputInfo except that the default size comes from the caller instead of being
    /// 132.
    /// </summary>
    internal static unsafe void CopyOutputInfoWithDefault(dtsOutputInfo* dest, dtsOutputInfo* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Same as CopySearchReportJob except that the default size comes from the caller instead of
    /// being 152.
    /// </summary>
    internal static unsafe void CopySearchReportJobWithDefault(dtsSearchReportJob* dest, dtsSearchReportJob* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Same as CopyCrashHandlerInfo except that the default size comes from the caller instead of
    /// being 368.
    /// </summary>
    internal static unsafe void CopyCrashHandlerInfoWithDefault(dtsCrashHandlerInfo* dest, dtsCrashHandlerInfo* source, int defaultSize)
    {
        int num = *(int*)dest;
        int num2 = ((num != 0) ? num : defaultSize);
        int num3 = *(int*)source;
        int num4 = ((num3 != 0) ? num3 : defaultSize);
        int num5 = ((num2 < num4) ? num2 : num4);
        int num6 = num;
        memmove(dest, source, (uint)num5);
        *(int*)dest = num6;
    }

    /// <summary>
    /// Zeroes all four ints of the struct and returns it, so the call can be chained.
    /// </summary>
    internal static unsafe dtsHitLocation* ResetHitLocation(dtsHitLocation* a)
    {
        *(int*)a = 0;
        *(int*)((byte*)a + 4) = 0;
        *(int*)((byte*)a + 8) = 0;
        *(int*)((byte*)a + 12) = 0;
        return a;
    }

    /// <summary>
    /// Clears the same seven leading bytes as ResetFileRecord and returns the struct.
    /// </summary>
    internal static unsafe dtsFileDate* InitFileDate(dtsFileDate* a)
    {
        *(short*)a = 0;
        *((byte*)a + 2) = 0;
        *((byte*)a + 3) = 0;
        *((byte*)a + 4) = 0;
        *((byte*)a + 5) = 0;
        *((byte*)a + 6) = 0;
        return a;
    }

    /// <summary>
    /// Same clearing as InitFileDate without a return value.
    /// </summary>
    internal static unsafe void ResetFileDate(dtsFileDate* a)
    {
        *(short*)a = 0;
        *((byte*)a + 2) = 0;
        *((byte*)a + 3) = 0;
        *((byte*)a + 4) = 0;
        *((byte*)a + 5) = 0;
        *((byte*)a + 6) = 0;
    }

    /// <summary>
    /// Stores the values in rm and rl. CreateAnalyzerJob passes rl to aoy, so this must run before
    /// jobs are created.
    /// </summary>
    internal static void SetLanguageParams(int LangID, int MaxTokenSize)
    {
        rm = LangID;
        rl = MaxTokenSize;
    }

    internal static unsafe CLanguageAnalyzerJobBase* CreateAnalyzerJob(CLangAnalyzer* a)
    {
        object[] args = new object[0];
        Trace.WriteLine(String.Format("makeAnalyzerInstance: creating job", args), "WordBrkShim");
        CWordBreakJob* ptr = (CWordBreakJob*)@new(84u);
        CWordBreakJob* ptr2;
        bool flag = false;
        // If aoy throws, flag stays false and the finally hands the block to delete, so a failed
        // construction does not keep it.
        try
        {
            if (ptr != null)
            {
                IClassFactory* pWordBreakerClass = (IClassFactory*)(*(int*)((byte*)a + 8));
                ptr2 = aoy(ptr, pWordBreakerClass, rl);
                flag = true;
            }
            else
            {
                ptr2 = null;
                flag = true;
            }
        }
        finally
        {
            if (!flag)
            {
                delete(ptr);
            }
        }
        if (ptr2 == null)
        {
            Trace.WriteLine("ERROR: makeAnalyzerInstance: cannot create instance, outofmem", "WordBrkShim");
        }
        return (CLanguageAnalyzerJobBase*)ptr2;
    }

    /// <summary>
    /// Ignores pSrc and returns the same negative constant on every call, so no text is supplied.
    /// </summary>
    internal static unsafe int FillBufferStub(tagTEXT_SOURCE* pSrc)
    {
        return -2147215488;
    }

    /// <summary>
    /// Adds to the list at offset 8 of the job. Failures are traced and then rethrown unchanged
    /// with throw;, so the caller still sees the original exception.
    /// </summary>
    internal static unsafe void AppendWordInfo(CWordBreakJob* a, dtsLaWordInfo* info)
    {
        try
        {
            AddWordInfo((WordInfoList*)((byte*)a + 8), info);
        }
        catch (Exception ex)
        {
            Trace.WriteLine(String.Format("ERROR: AppendWord: exception[{0}]", ex.Message), "WordBrkShim");
            throw;
        }
    }

    /// <summary>
    /// Passes the word and its length to aaj together with the string at offset 48 of the job.
    /// </summary>
    internal static unsafe void AppendWord(CWordBreakJob* a, char* word, int length)
    {
        aaj((DWString*)((byte*)a + 48), word, length);
    }

    /// <summary>
    /// Zeroes the stored pointer; nothing is released, so any pointer held before is simply
    /// dropped.
    /// </summary>
    internal static unsafe ComPointerHolder* ResetComPointerHolder(ComPointerHolder* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Unchecked read that may return null; GetComPointerChecked is the variant that rejects null.
    /// </summary>
    internal static unsafe IClassFactory* GetComPointer(ComPointerHolder* a)
    {
        return (IClassFactory*)(*(int*)a);
    }

    /// <summary>
    /// A null slot raises a COM error through _com_issue_error with a fixed code instead of
    /// returning null.
    /// </summary>
    internal static unsafe IClassFactory* GetComPointerChecked(ComPointerHolder* a)
    {
        if (*(int*)a == 0)
        {
            _com_issue_error(-2147467261);
        }
        return (IClassFactory*)(*(int*)a);
    }

    /// <summary>
    /// Returns the address of the slot itself, so a call can write a new interface pointer straight
    /// into the holder.
    /// </summary>
    internal static unsafe IClassFactory** GetComPointerRef(ComPointerHolder* a)
    {
        return (IClassFactory**)a;
    }

    /// <summary>
    /// Zeroes the stored pointer, as ResetComPointerHolder does for its holder.
    /// </summary>
    internal static unsafe WordBreakerHolder* ResetWordBreakerHolder(WordBreakerHolder* a)
    {
        *(int*)a = 0;
        return a;
    }

    /// <summary>
    /// Like GetComPointerChecked, raises a COM error when the slot is empty.
    /// </summary>
    internal static unsafe IWordBreaker* GetWordBreaker(WordBreakerHolder* a)
    {
        if (*(int*)a == 0)
        {
            _com_issue_error(-2147467261);
        }
        return (IWordBreaker*)(*(int*)a);
    }

    /// <summary>
    /// Address of the slot, for calls that fill it in place.
    /// </summary>
    internal static unsafe IWordBreaker** GetWordBreakerRef(WordBreakerHolder* a)
    {
        return (IWordBreaker**)a;
    }

    /// <summary>
    /// Zeroes the three pointer fields at 4, 8 and 12; the int at offset 0 is left alone.
    /// </summary>
    internal static unsafe std.StringList* InitStringList(std.StringList* a)
    {
        *(int*)((byte*)a + 4) = 0;
        *(int*)((byte*)a + 8) = 0;
        *(int*)((byte*)a + 12) = 0;
        return a;
    }

    /// <summary>
    /// Passes the first-element pointer to delete only when it is set, then zeroes all three
    /// fields, so a second call does nothing.
    /// </summary>
    internal static unsafe void ReleaseStringList(std.StringList* a)
    {
        uint num = (uint)(*(int*)((byte*)a + 4));
        if (num != 0)
        {
            delete(num);
        }
        *(int*)((byte*)a + 4) = 0;
        *(int*)((byte*)a + 8) = 0;
        *(int*)((byte*)a + 12) = 0;
    }

    /// <summary>
    /// The iterator records the list at offset 0 and the position at offset 4. A begin pointer past
    /// the pointer at offset 8 is reported through _invalid_parameter_noinfo before the iterator is
    /// filled.
    /// </summary>
    internal static unsafe std.ContainerIterator* GetListBegin(std.StringList* a, std.ContainerIterator* b)
    {
        LANGINFO* ptr = (LANGINFO*)(*(int*)((byte*)a + 4));
        *(int*)b = 0;
        if ((nuint)ptr > (uint)(*(int*)((byte*)a + 8)))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)b = (int)a;
        *(int*)((byte*)b + 4) = (int)ptr;
        return b;
    }

    /// <summary>
    /// Builds the end iterator from offset 8, with the same order check as GetListBegin.
    /// </summary>
    internal static unsafe std.ContainerIterator* GetListEnd(std.StringList* a, std.ContainerIterator* b)
    {
        LANGINFO* ptr = (LANGINFO*)(*(int*)((byte*)a + 8));
        *(int*)b = 0;
        if ((uint)(*(int*)((byte*)a + 4)) > (nuint)ptr)
        {
            _invalid_parameter_noinfo();
        }
        *(int*)b = (int)a;
        *(int*)((byte*)b + 4) = (int)ptr;
        return b;
    }

    /// <summary>
    /// Clears both the container and position fields, leaving an iterator that belongs to no list.
    /// </summary>
    internal static unsafe std.ContainerIterator* ResetListIterator(std.ContainerIterator* a)
    {
        *(int*)a = 0;
        *(int*)((byte*)a + 4) = 0;
        return a;
    }

    /// <summary>
    /// Iterators must belong to the same nonzero container, or _invalid_parameter_noinfo is called.
    /// Only then are the positions at offset 4 compared.
    /// </summary>
    internal static unsafe bool ListIteratorEquals(std.CheckedIterator* a, std.CheckedIterator* _Right)
    {
        uint num = (uint)(*(int*)a);
        if (num == 0 || (int)num != *(int*)_Right)
        {
            _invalid_parameter_noinfo();
        }
        return *(int*)((byte*)a + 4) == *(int*)((byte*)_Right + 4);
    }
}
