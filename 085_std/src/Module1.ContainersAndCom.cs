/*
 * Works on native structures through raw pointer offsets to 32-bit fields. These include a
 * vector-like StringList whose first, last and end-of-storage pointers sit at offsets 4, 8 and 12
 * and whose elements are 532 bytes, checked iterators that hold a container pointer and an element
 * pointer, and lists of 20-byte word-info records. Other routines keep reference counts on shared
 * BSTR data and copy VARIANTs. They also hold dts search-result, job-option and search-filter
 * handles, and the Reset and Replace methods free an old handle before storing a new one.
 * GetLanguageAnalyzer reads locale and token-size settings before calling aot. The sink methods
 * return fixed values, and IsEqualGUID compares GUIDs byte by byte.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using std;

internal partial class Module1
{
    /// <summary>
    /// Element count is the byte distance from first (offset 4) to last (offset 8) divided by the
    /// 532-byte element size; for example, first 1000 and last 2596 give 1596 / 532 = 3.
    /// </summary>
    internal static unsafe uint GetSize(StringList* a)
    {
        uint num = (uint) *(int*) ((IntPtr) a + 4);
        int num2;
        // A null first pointer means there is no buffer, so the count is zero and offset 8 is
        // never read.
        if (num == 0U)
        {
            num2 = 0;
        }
        else
        {
            num2 = (*(int*) ((IntPtr) a + 8) - (int) num) / 532;
        }

        return (uint)num2;
    }

    /// <summary>
    /// Capacity uses the end-of-storage pointer at offset 12 rather than the last pointer at offset
    /// 8, again divided by the 532-byte stride.
    /// </summary>
    internal static unsafe uint GetCapacity(StringList* a)
    {
        uint num = (uint) *(int*) ((IntPtr) a + 4);
        int num2;
        // As in GetSize, a null first pointer yields zero.
        if (num == 0U)
        {
            num2 = 0;
        }
        else
        {
            num2 = (*(int*) ((IntPtr) a + 12) - (int) num) / 532;
        }

        return (uint)num2;
    }

    /// <summary>
    /// All three pointers are cleared first, so a zero capacity leaves the list empty and returns
    /// false; any other capacity gets a block from aqw and returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Allocate(StringList* a, uint _Capacity)
    {
        *(int*) ((IntPtr) a + 4) = 0;
        *(int*) ((IntPtr) a + 8) = 0;
        *(int*) ((IntPtr) a + 12) = 0;
        if (_Capacity == 0U)
        {
            return false;
        }

        // Capacities above the limit that GetMaxSize also reports are passed to aqu before any
        // allocation is attempted.
        if (8073246U < _Capacity)
        {
            aqu();
        }

        // First and last both start at the new block, and end-of-storage is set capacity * 532 bytes
        // past it.
        LANGINFO* buffer = aqw((Allocator*) a, _Capacity);
        *(int*) ((IntPtr) a + 4) = (int) buffer;
        *(int*) ((IntPtr) a + 8) = (int) buffer;
        *(int*) ((IntPtr) a + 12) = (int) _Capacity * 532 + (int) buffer;
        return true;
    }

    /// <summary>
    /// Deletes the block only when first is non-null, then nulls all three pointers, so GetSize and
    /// GetCapacity report zero and a repeated call deletes nothing.
    /// </summary>
    internal static unsafe void ReleaseBuffer(StringList* a)
    {
        uint num = (uint) *(int*) ((IntPtr) a + 4);
        if (num != 0U)
        {
            delete((void*) num);
        }

        *(int*) ((IntPtr) a + 4) = 0;
        *(int*) ((IntPtr) a + 8) = 0;
        *(int*) ((IntPtr) a + 12) = 0;
    }

    /// <summary>
    /// This method and the next two return their first argument and ignore the other, matching the
    /// empty Allocator struct.
    /// </summary>
    internal static unsafe AllocatorHandle* CopyAllocatorHandle(AllocatorHandle* a, Allocator* _Al)
    {
        return a;
    }

    internal static unsafe Allocator* GetAllocator(Allocator* a)
    {
        return a;
    }

    [SpecialName]
    internal static unsafe Allocator* AssignAllocator(Allocator* a, Allocator* other)
    {
        return a;
    }

    /// <summary>
    /// Builds an iterator with the container pointer at offset 0 and the element pointer at offset
    /// 4. The container field is cleared first. The element pointer must lie from the container's
    /// first (offset 4) to its last (offset 8) inclusive, so the one-past-the-end position is
    /// accepted. A null container or an outside pointer goes to _invalid_parameter_noinfo.
    /// </summary>
    internal static unsafe ContainerIterator* InitIterator(ContainerIterator* a, LANGINFO* _Ptr, _Container_base* _Pvector)
    {
        *(int*) a = 0;
        if (_Pvector == null || (uint) *(int*) ((IntPtr) _Pvector + 4) > (uint) _Ptr || (uint) _Ptr > (uint) *(int*) ((IntPtr) _Pvector + 8))
        {
            _invalid_parameter_noinfo();
        }

        *(int*) a = (int) _Pvector;
        *(int*) ((IntPtr) a + 4) = (int) _Ptr;
        return a;
    }

    /// <summary>
    /// Nulls both fields; an iterator in this state fails the container check in IteratorsEqual and
    /// the distance methods.
    /// </summary>
    internal static unsafe CheckedIterator* ResetIterator(CheckedIterator* a)
    {
        *(int*) a = 0;
        *(int*) ((IntPtr) a + 4) = 0;
        return a;
    }

    /// <summary>
    /// Both iterators must belong to the same non-null container, otherwise
    /// _invalid_parameter_noinfo is called; equality then compares only the element pointers at
    /// offset 4.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IteratorsEqual(CheckedIterator* result, CheckedIterator* _Right)
    {
        uint num = (uint) *(int*) result;
        if (num == 0U || (int) num != *(int*) _Right)
        {
            _invalid_parameter_noinfo();
        }

        return (byte)((*(int*) ((IntPtr) result + 4) == *(int*) ((IntPtr) _Right + 4)) ? 1 : 0) != 0;
    }

    internal static unsafe IteratorHandle* ResetHandle(IteratorHandle* a)
    {
        *(int*) a = 0;
        return a;
    }

    /// <summary>
    /// This is the same limit that Allocate checks and GetAllocatorMaxSize returns.
    /// </summary>
    internal static unsafe uint GetMaxSize(StringList* a)
    {
        return 8073246U;
    }

    internal static unsafe void CheckRange(StringList* a, LANGINFO* _First, LANGINFO* _Last)
    {
    }

    /// <summary>
    /// Frees the block with delete whatever count is passed.
    /// </summary>
    internal static unsafe void DeallocateBlock(Allocator* a, LANGINFO* _Ptr, uint count)
    {
        delete((void*) _Ptr);
    }

    /// <summary>
    /// After the same container check as IteratorsEqual, the byte gap between the element pointers
    /// is divided by 532. For example, left at base + 1064 and right at base give 2, and swapping
    /// them gives -2.
    /// </summary>
    internal static unsafe int IteratorDistance(ContainerIterator* result, CheckedIterator* _Right)
    {
        uint num = (uint) *(int*) result;
        if (num == 0U || (int) num != *(int*) _Right)
        {
            _invalid_parameter_noinfo();
        }

        return (*(int*) ((IntPtr) result + 4) - *(int*) ((IntPtr) _Right + 4)) / 532;
    }

    /// <summary>
    /// Uses the same layout and bounds check as InitIterator, applied to a CheckedIterator.
    /// </summary>
    internal static unsafe CheckedIterator* InitCheckedIterator(CheckedIterator* a, LANGINFO* _Ptr, _Container_base* _Pvector)
    {
        *(int*) a = 0;
        if (_Pvector == null || (uint) *(int*) ((IntPtr) _Pvector + 4) > (uint) _Ptr || (uint) _Ptr > (uint) *(int*) ((IntPtr) _Pvector + 8))
        {
            _invalid_parameter_noinfo();
        }

        *(int*) a = (int) _Pvector;
        *(int*) ((IntPtr) a + 4) = (int) _Ptr;
        return a;
    }

    internal static unsafe uint GetAllocatorMaxSize(Allocator* a)
    {
        return 8073246U;
    }

    /// <summary>
    /// Identical to IteratorDistance, but both operands are CheckedIterator.
    /// </summary>
    internal static unsafe int IteratorDifference(CheckedIterator* result, CheckedIterator* _Right)
    {
        uint num = (uint) *(int*) result;
        if (num == 0U || (int) num != *(int*) _Right)
        {
            _invalid_parameter_noinfo();
        }

        return (*(int*) ((IntPtr) result + 4) - *(int*) ((IntPtr) _Right + 4)) / 532;
    }

    /// <summary>
    /// Sets the count at offset 4 to zero. Then, only when the int at offset 32 is non-zero, it
    /// writes the single 20-byte record held at offsets 12 to 28 into each of the first n slots of
    /// the buffer at offset 8, where n is the int at offset 0. For n = 3, the slots at buffer + 0,
    /// + 20 and + 40 all receive the same five ints, and offset 4 stays zero.
    /// </summary>
    internal static unsafe void CopyWordInfos(WordInfoList* a)
    {
        *(int*)((IntPtr) a + 4) = 0;
        if (*(int*) ((IntPtr) a + 32) != 0)
        {
            int index;
            int num = 0;
            if (0 < *(int*) a)
            {
                IntPtr intPtr = (IntPtr) a + 12;
                dtsLaWordInfo* other;
                WordInfoList* location = (WordInfoList*) ((IntPtr) a + 8);
                IntPtr intPtr2 = intPtr + 4;
                IntPtr intPtr3 = intPtr + 8;
                IntPtr intPtr4 = intPtr + 12;
                IntPtr intPtr5 = intPtr + 16;
                index = 0;
                do
                {
                    // location points at offset 8, so dereferencing it yields the buffer address;
                    // index advances in 20-byte steps.
                    other = (dtsLaWordInfo*) (*(int*) location + index);
                    *(int*) other = *(int*) intPtr;
                    *(int*) ((IntPtr) other + 4) = *(int*) intPtr2;
                    *(int*) ((IntPtr) other + 8) = *(int*) intPtr3;
                    *(int*) ((IntPtr) other + 12) = *(int*) intPtr4;
                    *(int*) ((IntPtr) other + 16) = *(int*) intPtr5;
                    num++;
                    index += 20;
                }
                while (num < *(int*) a);
            }
        }
    }

    /// <summary>
    /// Appends a copy of v and returns its index. ajv is called with the needed count before the
    /// slot address is computed from the buffer at offset 8, and the count at offset 4 is raised
    /// only after the copy. For example, with count 2 the record goes to buffer + 40, the count
    /// becomes 3 and 2 is returned.
    /// </summary>
    internal static unsafe int AddWordInfo(WordInfoList* a, dtsLaWordInfo* v)
    {
        ajv(a, *(int*) ((IntPtr) a + 4) + 1);
        dtsLaWordInfo* num = (dtsLaWordInfo*) (*(int*) ((IntPtr) a + 4) * 20 + *(int*) ((IntPtr) a + 8));
        dtsLaWordInfo* other = v;
        *(int*) num = *(int*) other;
        *(int*) ((IntPtr) num + 4) = *(int*) ((IntPtr) other + 4);
        *(int*) ((IntPtr) num + 8) = *(int*) ((IntPtr) other + 8);
        *(int*) ((IntPtr) num + 12) = *(int*) ((IntPtr) other + 12);
        *(int*) ((IntPtr) num + 16) = *(int*) ((IntPtr) other + 16);
        int num2 = *(int*) ((IntPtr) a + 4);
        int index = num2;
        *(int*) ((IntPtr) a + 4) = num2 + 1;
        return index;
    }

    /// <summary>
    /// This method, DestroyRangeTagged, ReleaseBlockRef and NoOpDeallocate all have empty bodies.
    /// </summary>
    internal static unsafe void DestroyRange(LANGINFO* _First, LANGINFO* _Last, Allocator* _Al)
    {
    }

    internal static unsafe _Nonscalar_ptr_iterator_tag CreateIteratorTag(LANGINFO** _First, LANGINFO** _Last)
    {
        _Nonscalar_ptr_iterator_tag tag = new _Nonscalar_ptr_iterator_tag();
        return tag;
    }

    internal static unsafe void DestroyRangeTagged(LANGINFO* _First, LANGINFO* _Last, Allocator* _Al, _Nonscalar_ptr_iterator_tag tag)
    {
    }

    internal static unsafe LANGINFO* UnwrapIterator(LANGINFO** _It)
    {
        return *_It;
    }

    internal static unsafe random_access_iterator_tag* MakeRandomAccessTag(random_access_iterator_tag* random_access_iterator_tag, LANGINFO** _It1, LANGINFO** _It2)
    {
        return random_access_iterator_tag;
    }

    internal static unsafe _Undefined_move_tag CreateMoveTag(LANGINFO** _It)
    {
        _Undefined_move_tag tag = new _Undefined_move_tag();
        return tag;
    }

    internal static unsafe void ReleaseBlockRef(Allocator* _Al, LANGINFO* _Ptr)
    {
    }

    internal static unsafe LANGINFO* UnwrapCheckedIterator(LANGINFO** _It, _Unchanged_checked_iterator_base_type_tag tag)
    {
        return *_It;
    }

    internal static unsafe void NoOpDeallocate(LANGINFO* _Ptr)
    {
    }

    /// <summary>
    /// Allocates nothing: the size is ignored and the caller's address is handed back for
    /// construction in place.
    /// </summary>
    internal static unsafe void* PlacementNew(uint size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Passes the address of the field at offset 12 of the logic_error to aug and returns what aug
    /// gives back.
    /// </summary>
    internal static unsafe sbyte* GetErrorMessage(logic_error* logic_error)
    {
        return aug((NativeString*) ((IntPtr) logic_error + 12));
    }

    internal static unsafe _Iterator_base* ResetIteratorBase(_Iterator_base* result)
    {
        *(int*) result = 0;
        return result;
    }

    /// <summary>
    /// HRESULTs with the sign bit set are failures and go to _com_issue_error; zero and positive
    /// success codes return silently.
    /// </summary>
    internal static void ThrowIfFailed(int hr)
    {
        if (hr < 0)
        {
            _com_issue_error(hr);
        }
    }

    /// <summary>
    /// Makes result share the data block of s rather than copying it. The pointer is copied and the
    /// count at offset 8 of that block is incremented atomically; the increment is skipped when s
    /// holds no data.
    /// </summary>
    [SpecialName]
    internal static unsafe _bstr_t* AssignBstr(_bstr_t* result, _bstr_t* s)
    {
        int num = *(int*) s;
        *(int*) result = num;
        if (num != 0)
        {
            InterlockedIncrement((int*) (num + 8));
        }

        return result;
    }

    /// <summary>
    /// Adds one reference to the shared data through the same counter at offset 8; an empty wrapper
    /// is left as is.
    /// </summary>
    internal static unsafe void AddRefBstr(_bstr_t* result)
    {
        uint num = (uint) *(int*) result;
        if (num != 0U)
        {
            InterlockedIncrement((int*) (num + 8U));
        }
    }

    /// <summary>
    /// Increments the counter at offset 8 and returns the value read afterwards, so a count of 1
    /// yields 2.
    /// </summary>
    internal static unsafe uint GetDataRefCount(_bstr_t.Data_t* result)
    {
        _bstr_t.Data_t* data = (_bstr_t.Data_t*) ((IntPtr) result + 8);
        InterlockedIncrement((int*) data);
        return (uint) *(int*) data;
    }

    /// <summary>
    /// VariantInit puts result into the empty state before VariantCopy, which clears its
    /// destination first, so stale bytes in result are not released as a value. A failed copy
    /// HRESULT is raised through _com_issue_error.
    /// </summary>
    [SpecialName]
    internal static unsafe _variant_t* AssignVariant(_variant_t* result, _variant_t* varSrc)
    {
        VariantInit((tagVARIANT*) result);
        int num = VariantCopy((tagVARIANT*) result, (tagVARIANT*) varSrc);
        if (num < 0)
        {
            _com_issue_error(num);
        }

        return result;
    }

    /// <summary>
    /// Zeros the ten ints from offset 4 to 40; the int at offset 0 is left untouched.
    /// </summary>
    internal static unsafe void ClearSearchResults(dtsSearchResults* a)
    {
        *(int*) ((IntPtr) a + 4) = 0;
        *(int*) ((IntPtr) a + 8) = 0;
        *(int*) ((IntPtr) a + 12) = 0;
        *(int*) ((IntPtr) a + 16) = 0;
        *(int*) ((IntPtr) a + 20) = 0;
        *(int*) ((IntPtr) a + 24) = 0;
        *(int*) ((IntPtr) a + 28) = 0;
        *(int*) ((IntPtr) a + 32) = 0;
        *(int*) ((IntPtr) a + 36) = 0;
        *(int*) ((IntPtr) a + 40) = 0;
    }

    /// <summary>
    /// Sorts through the handle stored at offset 4, passing flags and userField through unchanged.
    /// </summary>
    internal static unsafe void SortSearchResults(dtsSearchResults* a, int flags, sbyte* userField)
    {
        dtsSR_Sort((void*) *(int*) ((IntPtr) a + 4), flags, userField);
    }

    /// <summary>
    /// Frees the handle at offset 0 and nulls it, so a second call does nothing.
    /// </summary>
    internal static unsafe void FreeJobOptions(dtsJobOptions* b)
    {
        uint num = (uint) *(int*) b;
        if (num != 0U)
        {
            dtsJO_Free((void*) num);
            *(int*) b = 0;
        }
    }

    /// <summary>
    /// Frees any current handle before storing a new one from dtsJO_Create, so a repeated reset
    /// does not keep the old handle.
    /// </summary>
    internal static unsafe void ResetJobOptions(dtsJobOptions* a, dtsOptions* options)
    {
        uint num = (uint) *(int*) a;
        if (num != 0U)
        {
            dtsJO_Free((void*) num);
            *(int*) a = 0;
        }

        *(int*) a = (int) dtsJO_Create(options);
    }

    /// <summary>
    /// Fills options only when a handle exists; with a null handle, options is left as it was.
    /// </summary>
    internal static unsafe void GetJobOptions(dtsJobOptions* a, dtsOptions* options)
    {
        uint num = (uint) *(int*) a;
        if (num != 0U)
        {
            dtsJO_GetOptions((void*) num, options);
        }
    }

    /// <summary>
    /// Stores the handle that dtsSF_Copy returns for the handle of other, rather than the pointer
    /// of other itself.
    /// </summary>
    [SpecialName]
    internal static unsafe dtsSearchFilter* AssignSearchFilter(dtsSearchFilter* a, dtsSearchFilter* other)
    {
        *(int*) a = 0;
        *(int*) a = (int) dtsSF_Copy((void*) *(int*) other);
        return a;
    }

    /// <summary>
    /// The field is nulled before the old handle goes to dtsSF_Free, then set to a copy of the
    /// handle of other.
    /// </summary>
    internal static unsafe void ReplaceSearchFilter(dtsSearchFilter* a, dtsSearchFilter* other)
    {
        uint num = (uint) *(int*) a;
        if (num != 0U)
        {
            uint num2 = num;
            *(int*) a = 0;
            dtsSF_Free((void*) num2);
        }

        *(int*) a = (int) dtsSF_Copy((void*) *(int*) other);
    }

    /// <summary>
    /// Uses the same free-and-null step as ReplaceSearchFilter without a replacement, so calls
    /// after the first do nothing.
    /// </summary>
    internal static unsafe void FreeSearchFilter(dtsSearchFilter* a)
    {
        uint num = (uint) *(int*) a;
        if (num != 0U)
        {
            uint num2 = num;
            *(int*) a = 0;
            dtsSF_Free((void*) num2);
        }
    }

    /// <summary>
    /// Copies the five ints of a 20-byte word-info record, the same record size used by
    /// CopyWordInfos and AddWordInfo.
    /// </summary>
    [SpecialName]
    internal static unsafe dtsLaWordInfo* AssignWordInfo(dtsLaWordInfo* a, dtsLaWordInfo* other)
    {
        *(int*) a = *(int*) other;
        *(int*) ((IntPtr) a + 4) = *(int*) ((IntPtr) other + 4);
        *(int*) ((IntPtr) a + 8) = *(int*) ((IntPtr) other + 8);
        *(int*) ((IntPtr) a + 12) = *(int*) ((IntPtr) other + 12);
        *(int*) ((IntPtr) a + 16) = *(int*) ((IntPtr) other + 16);
        return a;
    }

    /// <summary>
    /// Returns 1 once the settings are read and aot has run, or 0 if anything in that block throws.
    /// Entry and exit are traced under the WordBrkShim category in either case.
    /// </summary>
    internal unsafe static int GetLanguageAnalyzer(dtsLanguageAnalyzerInterface* la)
    {
        try
        {
            Trace.WriteLine("GetLangAnalyzer: >>", "WordBrkShim");
            try
            {
                string text = ConfigurationSettings.AppSettings["WBLocale"];
                string text2 = ConfigurationSettings.AppSettings["WBMaxTokenSize"];
                int num = 0;
                // Locale defaults to 0 and token size to 20 when the settings are absent or empty.
                int num2 = 20;
                if (!string.IsNullOrEmpty(text))
                {
                    try
                    {
                        // A culture name gives its LCID. When the constructor throws, the text is
                        // parsed as a number instead, and if that also fails TryParse leaves num
                        // at 0.
                        num = new CultureInfo(text).LCID;
                    }
                    catch (Exception)
                    {
                        int.TryParse(text, out num);
                    }
                }

                if (!string.IsNullOrEmpty(text2))
                {
                    // A non-numeric value makes TryParse set num2 to 0 rather than keep the
                    // default of 20.
                    int.TryParse(text2, out num2);
                }

                Trace.WriteLine(string.Format("GetLangAnalyzer: locale[{0}:{2}], tokenSize[{1}]", num, num2, text), "WordBrkShim");
                Trace.WriteLine("GetLangAnalyzer: setting up interface...", "WordBrkShim");
                aot(la);
                // rm and rl are assigned only after aot returns, so a throw leaves them unchanged.
                rm = num;
                rl = num2;
                return 1;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ERROR: GetLangAnalyzer: failed to read shim settings[{0}]", ex.Message), "WordBrkShim");
            }

            return 0;
        }
        finally
        {
            Trace.WriteLine("GetLangAnalyzer: <<", "WordBrkShim");
        }
    }

    /// <summary>
    /// Reads the int at offset 52 of the job.
    /// </summary>
    internal static unsafe int GetJobFlags(CWordBreakJob* cwordBreakJob)
    {
        return *(int*) ((IntPtr) cwordBreakJob + 52);
    }

    /// <summary>
    /// This method and ReleaseSink return 1 without tracking a count.
    /// </summary>
    internal static unsafe uint AddRefSink(CWordSink* sink)
    {
        uint result = 1U;
        return result;
    }

    internal static unsafe uint ReleaseSink(CWordSink* sink)
    {
        uint result = 1U;
        return result;
    }

    internal static unsafe IWordSink* AsWordSink(IWordSink* iwordSink)
    {
        IWordSink* result = iwordSink;
        return result;
    }

    internal static unsafe IUnknown* AsUnknown(IUnknown* unknown)
    {
        IUnknown* result = unknown;
        return result;
    }

    /// <summary>
    /// RegisterSink and UnregisterSink return the same fixed negative HRESULT, which ThrowIfFailed
    /// would treat as a failure; WordBreak below returns 0.
    /// </summary>
    internal static unsafe int RegisterSink(CWordSink* sink)
    {
        int result = -2147467263;
        return result;
    }

    internal static unsafe int UnregisterSink(CWordSink* sink)
    {
        int result = -2147467263;
        return result;
    }

    internal static unsafe int WordBreak(CWordSink* sink, tagWORDREP_BREAK_TYPE breakType)
    {
        return 0;
    }

    /// <summary>
    /// Forwards to IsEqualGUID, which yields 1 for equal GUIDs and 0 otherwise.
    /// </summary>
    internal static unsafe int AreGuidsEqual(_GUID* guidOne, _GUID* guidOther)
    {
        return IsEqualGUID(guidOne, guidOther);
    }

    /// <summary>
    /// Walks rguid2 one byte at a time through ptr and reads rguid1 at the fixed offset0 distance,
    /// while b counts the bytes left starting from 16. A lower first byte in rguid1 returns 0 at
    /// once, and any mismatch ends the loop with 0. It returns 1 only when the sixteenth pair is
    /// also equal, so all 16 bytes must match.
    /// </summary>
    internal unsafe static int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte b = 16;
        _GUID* ptr = rguid2;
        sbyte b0 = *(sbyte*) rguid1;
        sbyte b1 = *(sbyte*) rguid2;
        int result;
        if (b0 < b1)
        {
            result = 0;
        }
        else
        {
            int offset0 = (int) ((byte*) rguid1 - (byte*) rguid2);
            while (b0 == b1)
            {
                if (b == 1)
                {
                    return 1;
                }

                b -= 1;
                ptr = (_GUID*) ((IntPtr) ptr + 1);
                b0 = *(sbyte*) ((IntPtr) ptr + offset0);
                b1 = *(sbyte*) ptr;
            }

            result = 0;
        }

        return result;
    }
}
