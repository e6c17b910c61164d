/*
 * Binds managed code to native code through a partial Module1 class that holds fixed-address
 * static state fields and a long table of extern methods. The externs reach C runtime string,
 * number and memory routines, Win32 file, registry, heap and library calls, and OLE helpers. They
 * also reach members of native C++ objects called with the thiscall convention, and the
 * dts-prefixed routines exported by WordBrk.dll. None of these methods has a managed body, so
 * every call crosses into native code and every pointer handed over must stay valid for the whole
 * call, pinned or natively allocated. Methods taking pthis need a live native object of the
 * declared type as their first argument.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.VisualC;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType gives this static one address for its whole lifetime, so native code
	/// may keep a pointer to it across garbage collections; the same holds for every field below.
	/// As an int it reads zero until something assigns it.
	/// </summary>
	[FixedAddressValueType]
	internal static int PendingCount;

	/// <summary>
	/// Like the other g.Progress.State fields here, it holds that type's default value until
	/// assigned.
	/// </summary>
	[FixedAddressValueType]
	internal static g.Progress.State CurrentState;

	/// <summary>
	/// A static bool starts false, so any reader that runs before an assignment sees false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool IsShutdown;

	[FixedAddressValueType]
	internal static g.Progress.State PreviousState;

	/// <summary>
	/// Being int, increments past int.MaxValue wrap to int.MinValue in an unchecked context and
	/// throw in a checked one.
	/// </summary>
	[FixedAddressValueType]
	internal static int RetryCount;

	[FixedAddressValueType]
	internal static g.Progress.State TargetState;

	[FixedAddressValueType]
	internal static g.Progress.State FinalState;

	/// <summary>
	/// Unsigned, so subtracting one from zero wraps to 4294967295 rather than going negative.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Points at a slot holding a parameterless function pointer, not at a function, so calling
	/// through it needs one extra dereference. It is null until assigned, the same as the field
	/// after it.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	[FixedAddressValueType]
	internal static ProgressTracker Tracker;

	/// <summary>
	/// Unmanaged with no DllImport means native code provides the body rather than a named DLL.
	/// PreserveSig hands back exactly what that code returns, with no HRESULT-to-exception
	/// translation.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	/// <summary>
	/// Cdecl makes the caller pop the arguments, as the C runtime expects. SetLastError makes the
	/// runtime save the thread's Win32 error right after the call, for Marshal.GetLastWin32Error to
	/// read later.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int x);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	/// <summary>
	/// StdCall is the Win32 API convention, where the callee pops its own arguments; on 32-bit,
	/// declaring Cdecl instead would leave the stack unbalanced after each call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("kernel32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint dwMilliseconds);

	/// <summary>
	/// A string argument is marshaled by default as a temporary zero-terminated ANSI copy that is
	/// released after the call returns. Native code must therefore copy the text and not keep the
	/// pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportError(string what, Exception ex);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportMessage(string what);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ClearErrors();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ChainExceptions(Exception what, Exception what2);

	/// <summary>
	/// The delegate reaches native code as a function pointer thunk, and that thunk stays valid
	/// only while the delegate object is alive. If native code stores it, the managed side must
	/// hold a reference, for example in a static field, or later calls land in freed memory.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void SetExitHandler(EventHandler f);

	/// <summary>
	/// Naming the exact decorated export in EntryPoint makes the runtime bind that symbol instead
	/// of searching for the method name. The same applies to every WordBrk.dll import below with a
	/// decorated name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?_cexit@@YAXXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	/// <summary>
	/// Raw void* values go in and come back out with no marshaling, so the caller sees exactly the
	/// bits the native function produced.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?_encode_pointer@@YAPAXPAX@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encode_pointer(void* p);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?_decode_pointer@@YAPAXPAX@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _decode_pointer(void* p);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?_encoded_null@@YAPAXXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encoded_null();

	/// <summary>
	/// _EXCEPTION_POINTERS is the Win32 block pairing an exception record with a thread context.
	/// The pointer must refer to one that stays valid for the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	/// <summary>
	/// ThisCall passes pthis in the ECX register on 32-bit x86 (on 64-bit the convention setting is
	/// ignored). pthis must point at a live, correctly laid-out native object, which the runtime
	/// cannot check. This applies to every ThisCall import here.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0exception@std@@QAE@XZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ReleaseException(std.exception* pthis);

	/// <summary>
	/// The runtime neither copies nor frees the returned sbyte*. new string(ptr) reads it up to the
	/// first zero byte, and that read must happen while the memory behind it still exists.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?what@exception@std@@UBEPBDXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* ExceptionMessage(std.exception* pthis);

	/// <summary>
	/// Both arguments are native object pointers, and the returned pointer is passed through
	/// unchecked, so a null or stale value reaches the caller as is.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??4exception@std@@QAEAAV01@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* AssignException(std.exception* pthis, std.exception* other);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0bad_cast@std@@QAE@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ReleaseString(NativeString* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?_is_exception_typeof@@YAXABVtype_info@@PAX@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void FreeBlock(void* block);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?what@bad_cast@std@@UBEPBDXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* StringCStr(NativeString* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??4bad_cast@std@@QAEAAV01@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeString* AppendString(NativeString* pthis, NativeString* other);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?delete@@YAXPAX@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* obj);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0ostream_withassign@std@@QAE@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cm* WriteBuffer(std.cm* pthis, sbyte* ptr, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0__non_rtti_object@std@@QAE@ABQBD@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cl* AppendText(std.cl* pthis, sbyte* rhs);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0__non_rtti_object@std@@QAE@ABQBDH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cl* AppendTextN(std.cl* pthis, sbyte* text, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0badseed@invalid_argument@std@@QAE@ABQBDH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WriteStreamText(std.cc* pthis, sbyte* text, int p2);

	/// <summary>
	/// The sbyte result is signed, so byte values 128 to 255 come back as -128 to -1. Casting to
	/// byte restores the 0 to 255 code, for example -23 becomes 233.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?_Type@__non_rtti_object@std@@CADPBDH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte ReadChar(std.cq* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?Init@ios_base@std@@IAEXH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int SetStreamWidth(std.ios_base* pthis, int p1);

	/// <summary>
	/// To pass a byte code above 127, convert it with unchecked((sbyte)value); for example, 233
	/// goes over as -23 and arrives as the same bit pattern.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?exceptions@ios_base@std@@QBEHXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int PutChar(std.cc* pthis, sbyte p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?flags@ios_base@std@@QAEHH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int GetStreamFlags(std.ios_base* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?flags@ios_base@std@@QBEHXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ResetStreamWidth(std.ios_base* pthis);

	/// <summary>
	/// The uint result cannot be negative. Comparing it with an int in C# widens both to long, so a
	/// negative int never matches it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint MeasureString(sbyte* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0ios_base@std@@IAE@H@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void FlushStream(std.cc* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??_1ios_base@std@@UAE@XZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void CloseStream(std.cc* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0ios_base@std@@IAE@XZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cm* AdvanceBuffer(std.cm* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0ios_base@std@@QAE@XZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cm* GetStreamBuffer(std.cq* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int GetLastStatus();

	/// <summary>
	/// U1 makes the runtime read a single byte of the native result, with any nonzero byte meaning
	/// true. Default bool marshaling would read four bytes as a Win32 BOOL instead.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool ComparePointers(int* ptr, int* p1);

	/// <summary>
	/// The bool argument is sent as one byte, 1 for true and 0 for false, because of the U1
	/// marshaling on it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?clear@ios_base@std@@QAEXHH@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void SetStreamBit(std.cq* pthis, [In] int p1, [In] [MarshalAs(UnmanagedType.U1)] bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxDetectRethrow([In] void* ExceptionObject);

	/// <summary>
	/// [In] on a raw pointer parameter changes nothing: the address is passed as is and native code
	/// sees the caller's memory directly.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxRegisterExceptionObject([In] void* ExceptionObject, [In] void* ExceptionRegistration);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxExceptionFilter([In] void* ptr, void* pExcept, int p2, void* pHandler);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?failure@ios_base@std@@QBEHXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.cc* GetStreamLocale(std.cq* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool HasPendingException();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?close@ios_base@std@@QAEXXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ResetBuffer(std.cm* thisPtr);

	/// <summary>
	/// The sbyte* must address a zero-terminated byte string that is pinned or natively allocated
	/// for the call, such as a fixed byte array ending in 0. A managed string must be converted
	/// first.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int atoi([In] sbyte* ptr);

	/// <summary>
	/// C# char is a 16-bit UTF-16 unit, the same size as the Windows wchar_t, so a fixed char* over
	/// a string can be passed straight through as a wide string.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _wcsicmp([In] char* str1, [In] char* str2);

	/// <summary>
	/// The uint counts stand in for size_t, which is 32 bits only in a 32-bit process.
	/// numberOfElements is the buffer length in bytes, including room for the terminating zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int getenv_s([In][Out] uint* pReturnValue, [In][Out] sbyte* key, uint numberOfElements, [In] sbyte* varName);

	/// <summary>
	/// p2 is a byte count. A zero result means the two ranges are equal, and the sign of a nonzero
	/// result gives the order of the first differing byte.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int memcmp([In] void* p0, [In] void* p1, uint p2);

	/// <summary>
	/// cchBuffer counts characters. On success the result is the length without the terminator. If
	/// the buffer is too small, the result is the size needed including the terminator: a
	/// 20-character short path with cchBuffer 10 returns 21. Zero means failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetShortPathNameA([In][Out] sbyte* lpszLongPath, [In][Out] sbyte* lpszShortPath, [In][Out] uint cchBuffer);

	/// <summary>
	/// Zero means the strings match ignoring case; negative or positive gives their order after
	/// case folding.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _stricmp([In] sbyte* ansiString1, [In] sbyte* ansiString2);

	/// <summary>
	/// The argument must be EOF or a value from 0 to 255. A byte read as sbyte, such as -23, must
	/// go through byte first to become 233.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int isalpha(int _what);

	/// <summary>
	/// p0 is the buffer size in characters. The result is the path length without its terminator,
	/// or a larger required size when p0 is too small, so result &gt;= p0 means nothing usable was
	/// written.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetTempPathW([In] uint p0, [Out] char* p1);

	/// <summary>
	/// U2 sends the char as its 16-bit value. The result points into str itself, or is null when
	/// the character is absent.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe char* wcschr([In] char* str, [In] [MarshalAs(UnmanagedType.U2)] char c);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe char* CopyWideString([In][Out] char* _Dest, [In] char* _Source);

	/// <summary>
	/// A cbMultiByte of -1 treats the input as zero-terminated and counts the terminator: "hello"
	/// gives 6. A cchWideChar of 0 writes nothing and returns the characters needed, so callers can
	/// size the buffer with one call and convert with a second.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int MultiByteToWideChar([In] uint CodePage, [In] uint Flags, [In] sbyte* lpMultiByteStr, [In] int cbMultiByte, [Out] char* lpWideCharStr, [In] int cchWideChar);

	/// <summary>
	/// count is in characters, not bytes. Comparison stops at the first difference, at a
	/// terminator, or after count characters.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int wcsncmp([In] char* first, [In] char* last, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _wcsnicmp([In] char* string1, [In] char* string2, uint count);

	/// <summary>
	/// The result is a BSTR of ui characters allocated by OLE; it must be released with
	/// SysFreeString, not delete or HeapFree. A null strIn gives an uninitialized buffer of that
	/// length.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe char* SysAllocStringLen([In] char* strIn, [In] uint ui);

	/// <summary>
	/// The C long type is 32 bits on Windows, which is why an int return is enough here.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int atol([In] sbyte* str);

	/// <summary>
	/// p3 receives the bytes actually read, and p4 is null for synchronous reads. A nonzero result
	/// means success; for a synchronous file read, success with zero bytes read means end of file.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ReadFile([In][Out] void* p0, [In][Out] void* p1, [In][Out] uint p2, uint* p3, _OVERLAPPED* p4);

	/// <summary>
	/// Only the low 32 bits are returned; the high part goes to p1. A 5 GiB file gives 1 in p1 and
	/// 1073741824 as the result. A result of 0xFFFFFFFF may be a real size or a failure, so the
	/// saved last error decides.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetFileSize([In][Out] void* p0, [Out] uint* p1);

	/// <summary>
	/// A nonzero result means the handle was closed; it must not be closed a second time.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CloseHandle([In][Out] void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WriteFile([In] void* hFile, [In][Out] void* lpBuffer, [In][Out] uint nNumberOfBytesToWrite, [Out] uint* pdwNumberOfBytesWritten, [In][Out] _OVERLAPPED* lpOverlapped);

	/// <summary>
	/// p1 and the value at p2 form a signed 64-bit distance, and p3 picks the starting point. The
	/// result is the new low 32 bits, with the high part written back through p2 when p2 is not
	/// null.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SetFilePointer([In][Out] void* p0, [In][Out] int p1, int* p2, [In][Out] uint p3);

	/// <summary>
	/// Failure comes back as INVALID_HANDLE_VALUE, which is -1 as a pointer, not as null. A null
	/// check alone does not detect a failed open.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* CreateFileW([In][Out] char* lpFileName, [In][Out] uint dwDesiredAccess, [In][Out] uint dwShareMode, [In][Out] _SECURITY_ATTRIBUTES* lpSecurityAttributes, [In][Out] uint dwCreationDisposition, [In][Out] uint dwFlagsAndAttributes, [In][Out] void* hTemplateFile);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?_Ipfx@ios_base@std@@QAE_NXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool IsStreamGood(std.ios_base* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?_Osfx@ios_base@std@@QAE_NXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool IsStreamFailed(std.ios_base* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* FindSubstring([In] sbyte* s1, [In] sbyte* s2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void _CxxThrowException([In] void* pExceptionObject, [In][Out] _s__ThrowInfo* pThrowInfo);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* AllocateNothrow(uint cb, [In] std.nothrow_t* param1);

	/// <summary>
	/// p1 receives a pointer to the first character not parsed, and p2 is the base, with 0 meaning
	/// base detected from the prefix: "0x1A" with base 0 gives 26. Values out of range clamp to
	/// int.MaxValue or int.MinValue and set errno to ERANGE.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int strtol([In] sbyte* p0, sbyte** p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int isalnum([In] int param0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* FindChar([In] sbyte* p0, int p1);

	/// <summary>
	/// _Size is the whole buffer length in bytes, terminator included. If no zero byte appears
	/// within _Size, the call fails with an error code instead of converting.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _strlwr_s([In][Out] sbyte* _String, [In] uint _Size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _strupr_s([In][Out] sbyte* _String, [In] uint _Size);

	/// <summary>
	/// Scanning stops after p1 bytes: "abc" with a limit of 10 gives 3, while 10 bytes with no zero
	/// and a limit of 10 give 10.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint strnlen([In] sbyte* p0, uint p1);

	/// <summary>
	/// Input and output buffers each come with their own int length, so the caller must size and
	/// pin both before the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int dtssUtf8Decode([In] char* p0, [In] int p1, [In][Out] sbyte* p2, [In][Out] int p3, [In] int p4);

	/// <summary>
	/// lpDefaultChar and lpUsedDefaultChar must both be null when CodePage is 65001 (UTF-8), or the
	/// call fails. A cbMultiByte of 0 returns the bytes needed without writing anything.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideCharToMultiByte([In] uint CodePage, [In] uint Flags, [In] char* lpWideCharStr, [In] int cchWideChar, [Out] sbyte* lpMultiByteStr, [In] int cbMultiByte, [In] sbyte* lpDefaultChar, [Out][Optional] int* lpUsedDefaultChar);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int dtssUtf8Encode([In][Out] sbyte* p0, [In][Out] int p1, [In] char* p2, [In] int p3, [In] int p4);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* AllocateBlock(uint cb);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int strncmp([In] sbyte* string1, [In] sbyte* string2, uint count);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _strnicmp([In] sbyte* string1, [In] sbyte* string2, uint count);

	/// <summary>
	/// Unlike memcpy, overlapping source and destination are handled, so shifting bytes within one
	/// buffer is allowed. The result is dest.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* memmove([In][Out] void* dest, [In] void* source, uint count);

	/// <summary>
	/// param2 is the buffer size in bytes and param3 the radix, from 2 to 36. long.MinValue in
	/// radix 10 is 20 characters with its sign, so it needs 21 bytes with the terminator.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _i64toa_s([In] long param0, [In][Out] sbyte* param1, [In] uint param2, [In] int param3);

	/// <summary>
	/// ulong.MaxValue takes 20 decimal digits, so 21 bytes; in radix 2 it takes 64 digits, so 65
	/// bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _ui64toa_s([In] ulong param0, [In][Out] sbyte* param1, [In] uint param2, [In] int param3);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _ultoa_s([In] uint param0, [In][Out] sbyte* param1, [In] uint param2, [In] int param3);

	/// <summary>
	/// int.MinValue prints as 11 characters in radix 10, so the buffer needs at least 12 bytes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _itoa_s([In] int param0, [In][Out] sbyte* param1, [In] uint param2, [In] int param3);

	/// <summary>
	/// Each successful LoadLibraryW adds one reference to the module and each FreeLibrary removes
	/// one. The module is unloaded only when the count reaches zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int FreeLibrary([In][Out] HINSTANCE__* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _purecall();

	/// <summary>
	/// p1 is converted to char before the search, and the result is the last match or null.
	/// Searching for 0 returns a pointer to the terminator.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* strrchr([In] sbyte* str, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int isspace([In] int param0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0_Winit@ios_base@std@@QAE@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.bk* AssignWide(std.bk* pthis, char* rhs);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0exception@std@@QAE@ABVbad_alloc@1@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* AssignFromCString(std.exception* pthis, sbyte** param1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0__non_rtti_object@std@@QAE@PBD@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe NativeString* AppendCString(NativeString* pthis, [In] sbyte* param1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0exception@std@@QAE@ABV01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* CloneException(std.exception* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _invalid_parameter_noinfo();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _com_issue_error(int p0);

	/// <summary>
	/// Registry calls return a Win32 error code directly, 0 on success, instead of setting the last
	/// error. Their result is what to check.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegCloseKey([In][Out] HKEY__* p0);

	/// <summary>
	/// The int is an HRESULT handed back unchanged, since PreserveSig is on by default for
	/// DllImport. Negative values mean failure and no exception is thrown.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CLSIDFromString([In] char* lpsz, _GUID* pclsid);

	/// <summary>
	/// p5 is a byte count on input and on output. A REG_SZ value "abc" needs 8 bytes (four UTF-16
	/// units with the terminator), and a smaller buffer yields error 234 with the needed size in
	/// p5.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegQueryValueExW([In][Out] HKEY__* p0, [In] char* p1, uint* p2, uint* p3, byte* p4, uint* p5);

	/// <summary>
	/// p2 counts characters including the terminator, so at most p2 - 1 characters are copied
	/// before the zero: "hello" with p2 of 4 gives "hel".
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe char* lstrcpynW([In][Out] char* p0, [In] char* p1, int p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?c_str@basic_string@std@@QBEPBDXZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe char* WideCStr(std.bk* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??1bad_alloc@std@@UAE@XZ", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ClearWide(std.bk* pthis);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="?assign@exception@std@@QAEAAV12@PBD@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.bk* AppendWide(std.bk* pthis, [In] char* param1);

	/// <summary>
	/// p1 is a zero-based index; stepping it up until the result is 259 visits every subkey. On
	/// input p3 holds the name buffer size in characters; on output it holds the name length
	/// without the terminator.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegEnumKeyExW([In][Out] HKEY__* p0, [In] uint p1, [In][Out] char* p2, [In][Out] uint* p3, [In][Out] uint* p4, [In][Out] char* p5, [In][Out] uint* p6, [In][Out] _FILETIME* p7);

	/// <summary>
	/// p4 receives an open key that stays open until passed to RegCloseKey, on every path including
	/// error paths after a successful open.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RegOpenKeyExW([In][Out] HKEY__* p0, [In] char* p1, [In][Out] uint p2, [In][Out] uint p3, [Out] HKEY__** p4);

	/// <summary>
	/// The @ prefix lets the C# keyword new serve as this method's name.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("msvcrt.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0Init@ios_base@std@@QAE@ABVInit@01@@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe VectorIteratorBase* AssignBuffer(VectorIteratorBase* pthis, VectorIteratorBase* param1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.ThisCall, EntryPoint="??0failure@ios_base@std@@QAE@ABV01@H@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe StringIteratorBase* AssignBlock(StringIteratorBase* pthis, StringIteratorBase* param1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsJO_GetOptions", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtsJO_GetOptions([In][Out] void* p0, [In][Out] dtsOptions* p1);

	/// <summary>
	/// dtsJO_Create, dtsSR_Copy and dtsSF_Copy return opaque void* values that managed code cannot
	/// inspect. They are handled only through the native routines declared alongside them.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsJO_Create", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* dtsJO_Create([In][Out] dtsOptions* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsSF_Free", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtsSF_Free([In][Out] void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsSR_Copy", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* dtsSR_Copy([In][Out] void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsSF_Copy", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* dtsSF_Copy([In][Out] void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsSR_Sort", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtsSR_Sort([In][Out] void* p0, int p1, [In] sbyte* p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="dtsJO_Free", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtsJO_Free([In][Out] void* p0);

	/// <summary>
	/// The variant is set to VT_EMPTY. This must happen before a variant is used as the VariantCopy
	/// destination, because VariantCopy first clears the destination, and clearing uninitialized
	/// memory would release garbage.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void VariantInit([In][Out] tagVARIANT* p0);

	/// <summary>
	/// The process heap handle belongs to the process and is never closed. Memory passed to
	/// HeapFree with it must have come from that same heap.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* GetProcessHeap();

	/// <summary>
	/// p0 is the destination and p1 the source. The int is an HRESULT, negative on failure, and no
	/// exception is raised for it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("OLEAUT32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int VariantCopy([In][Out] tagVARIANT* p0, [In][Out] tagVARIANT* p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int HeapFree([In] void* hHeap, uint p1, [In][Out] void* p2);

	/// <summary>
	/// The result is the incremented value, and the increment is atomic against other interlocked
	/// operations on the same int. The int must be 32-bit aligned and must not move during the
	/// call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InterlockedIncrement([In][Out] int* lpAddend);

	/// <summary>
	/// A null result means the library could not be loaded, and the reason is in the error saved by
	/// SetLastError.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* LoadLibraryW([In] char* p0);

	/// <summary>
	/// Through P/Invoke this reads the thread's current error, which runtime work since the earlier
	/// call may have replaced. Marshal.GetLastWin32Error returns the value saved right after that
	/// call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();

	/// <summary>
	/// The result counts characters including the terminator: an expansion of 12 characters returns
	/// 13. A result larger than p2 means the buffer was too small and must be grown to that size.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("KERNEL32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint ExpandEnvironmentStringsW([In] char* p0, [Out] char* p1, [In][Out] uint p2);

	/// <summary>
	/// A GUID string is 38 characters in braces plus a terminator, so cchMax must be at least 39.
	/// The result counts characters with the terminator, or is 0 when the buffer is too small.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("OLE32.dll", CallingConvention=CallingConvention.StdCall, EntryPoint="", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int StringFromGUID2([In] _GUID* rguid, [In][Out] char* lpsz, [In][Out] int cchMax);

	/// <summary>
	/// status points at a 16-bit value that the native side writes, so the caller passes the
	/// address of a short local. The options block must stay pinned or native for the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?dtssSetOptions@@YAXPAUdtsOptions@@PAF@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtssSetOptions([In][Out] dtsOptions* pOptions, [In][Out] short* status);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("WordBrk.dll", CallingConvention=CallingConvention.Cdecl, EntryPoint="?dtssGetOptions@@YAXQAUdtsOptions@@PAF@Z", SetLastError=true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void dtssGetOptions([In][Out] dtsOptions* pOptions, [In][Out] short* status);
}
