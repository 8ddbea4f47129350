/*
 * Supports a license tool whose entry point opens a Windows Forms window. It derives machine and
 * drive identifiers by hashing registry, volume and disk data, and packs them into checksummed
 * product keys and 66-character registration IDs. It then loads a license file whose RSA-protected
 * key decrypts serialized C# source, which is compiled in memory and invoked by reflection. Around
 * this sits mixed-mode runtime support: native imports from the C and C++ runtimes, kernel32,
 * setupapi, advapi32 and OpenSSL, GC handles kept in native memory, per-domain exit lists and a
 * reference-counted lock object. Registration IDs built by BuildRegistrationId are decoded by
 * DecodeRegistrationId, and LoadLicenseAssembly hashes the result and compares it with the license
 * before any decryption.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.CSharp;
using Microsoft.Win32;

internal partial class Module1
{
    /// <summary>
    /// The first OnAppExit in this domain sets this to 1 through Interlocked.Exchange, so later
    /// exit calls skip the teardown; ResetExitGuard puts it back to 0. FixedAddressValueType keeps
    /// this field and the others here at one address for the life of the domain, so native code can
    /// hold pointers to them.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitGuard;

    /// <summary>
    /// One of four progress states that the Reset methods below set back to Uninitialized;
    /// ResetProgressStateB clears this one.
    /// </summary>
    [FixedAddressValueType]
    internal static d.Progress.State progressState;

    [FixedAddressValueType]
    internal static bool flagD;

    [FixedAddressValueType]
    internal static d.Progress.State progressStateG;

    /// <summary>
    /// Gate for OnAppExit: while it is 0 the handler returns without touching exitGuard or the
    /// domain count. ResetExitRegistered clears it.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitRegistered;

    [FixedAddressValueType]
    internal static d.Progress.State progressStateL;

    [FixedAddressValueType]
    internal static d.Progress.State progressStateO;

    /// <summary>
    /// Slot capacity of the per-domain exit list. _initatexit_app_domain sets it to 32, matching
    /// the 128-byte block it allocates at four bytes per slot.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    /// <summary>
    /// Start of the per-domain exit list, stored as a value passed through _encode_pointer, so it
    /// must go through _decode_pointer before it is used.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// End of the used part of the same list; right after initialization it equals the start, which
    /// marks the list as empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Address of a GCHandle for the shared lock object, or null; GetSharedValue turns it back into
    /// a GCHandle. SetSharedValue and EnsureSharedValue clear it before they store a new value.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* tlsHandle;

    /// <summary>
    /// Number of EnsureSharedValue calls not yet matched by a release; when a release brings it to
    /// 0 the shared value is freed. It is reset to 0 whenever a new value is created.
    /// </summary>
    [FixedAddressValueType]
    internal static int tlsRefCount;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _getFiberPtrId();

    /// <summary>
    /// SetLastError = true on these imports keeps the Win32 error of each call available to
    /// Marshal.GetLastWin32Error after it returns.
    /// </summary>
    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void __security_init_cookie();

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void Sleep(uint p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void ReportError(string p0, Exception p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void ReportMessage(string p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void ClearErrorState();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void ChainException(Exception p0, Exception p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void RegisterUnloadHandler(EventHandler p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _cexit();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void terminate();

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.locale.facet* AcquireFacet(std.locale.facet* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_string* AssignString(std.basic_string* p0, std.basic_string* p1);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyString(std.basic_string* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* GetStringCStr(std.basic_string* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* @new(uint p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void delete(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FreeNative(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void FreeFacetSlot(int p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void ReleaseFacetSlot(int p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.exception* CopyException(std.exception* p0, std.exception* p1);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void DestroyException(std.exception* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void abort();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encode_pointer(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _decode_pointer(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* _encoded_null();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint MeasureCString(sbyte* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return : MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool CompareKeys(int* p0, int* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int GetLastErrorCode();

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    [return : MarshalAs(UnmanagedType.U1)]
    public static extern unsafe bool IsStreamGood(std.ios_base* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetStreamState(std.ios_base* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetStreamFlags(std.ios_base* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetStreamFlags(std.ios_base* p0, int p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_ostream* GetStreamBuffer(std.basic_ostream* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetStringSize(std.basic_string* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetStringCapacity(std.basic_string* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void SetBufferState(std.basic_ios* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_streambuf* GetBufferLocale(std.basic_ios* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_ostream* GetStreamBufferBase(std.basic_ostream* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int PutCharacter(std.basic_streambuf* p0, sbyte p1);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FlushBuffer(std.basic_streambuf* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.SwapSlotB* ConcatIterators(std.SwapSlotB* p0, std.SwapSlotB* p1);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ResetStreamBuffer(std.basic_streambuf* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_ostream* GetStreamBufferFromStream(std.basic_ios* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void ClearStreamBuffer(std.basic_ostream* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int WriteBlock(std.basic_streambuf* p0, sbyte* p1, int p2);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte ReadCharacter(std.basic_ios* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int __CxxQueryExceptionSize();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* AllocNative(uint p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    [return : MarshalAs(UnmanagedType.U1)]
    public static extern bool HasPendingException();

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* GetExceptionMessage(std.exception* p0);

    [DllImport("msvcp90.dll",
        CallingConvention = CallingConvention.ThisCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe std.basic_string* AssignString(std.basic_string* p0, sbyte* p1);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int CloseHandle(void* p0);

    [DllImport("setupapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetupDiEnumDeviceInterfaces(void* p0, _SP_DEVINFO_DATA* p1, _GUID* p2, uint p3,
        _SP_DEVICE_INTERFACE_DATA* p4);

    [DllImport("setupapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetupDiGetDeviceInterfaceDetailA(void* p0, _SP_DEVICE_INTERFACE_DATA* p1,
        _SP_DEVICE_INTERFACE_DETAIL_DATA_A* p2, uint p3, uint* p4, _SP_DEVINFO_DATA* p5);

    /// <summary>
    /// Used by DoIDENTIFY. It returns nonzero on success and writes the returned byte count through
    /// p6; a null p7 makes the call synchronous.
    /// </summary>
    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int DeviceIoControl(void* p0, uint p1, void* p2, uint p3, void* p4, uint p5, uint* p6,
        _OVERLAPPED* p7);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* memset(void* p0, int p1, uint p2);

    [DllImport("setupapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetupDiDestroyDeviceInfoList(void* p0);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetDriveTypeA(sbyte* p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* FindSubstring(sbyte* p0, sbyte* p1);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint QueryDosDeviceA(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("setupapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* SetupDiGetClassDevsA(_GUID* p0, sbyte* p1, HWND__* p2, uint p3);

    /// <summary>
    /// CreateFileA returns INVALID_HANDLE_VALUE rather than null on failure, and a handle it opens
    /// must be released with CloseHandle.
    /// </summary>
    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* CreateFileA(sbyte* p0, uint p1, uint p2, _SECURITY_ATTRIBUTES* p3, uint p4,
        uint p5, void* p6);

    [DllImport("setupapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint CM_Get_Device_IDA(uint p0, sbyte* p1, uint p2, uint p3);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int GetVersionExA(_OSVERSIONINFOA* p0);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern uint GetLastError();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strcpy_s(sbyte* p0, uint p1, sbyte* p2);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe sbyte* strncpy(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int isprint(int p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int tolower(int p0);

    [DllImport("user32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int MessageBoxA(HWND__* p0, sbyte* p1, sbyte* p2, uint p3);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int isalnum(int p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* malloc(uint p0);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* GetCurrentProcess();

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int isspace(int p0);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void free(void* p0);

    /// <summary>
    /// GetAdaptersInfo reports the needed buffer size through p1 when the buffer passed is too
    /// small, so callers usually call it twice.
    /// </summary>
    [DllImport("iphlpapi.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe uint GetAdaptersInfo(_IP_ADAPTER_INFO* p0, uint* p1);

    [DllImport("msvcr90.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true),
     MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int strncmp(sbyte* p0, sbyte* p1, uint p2);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int SetPriorityClass(void* p0, uint p1);

    [DllImport("kernel32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe void GetSystemInfo(_SYSTEM_INFO* p0);

    /// <summary>
    /// These OpenSSL entry points have no DllImport, so their bodies are native code in this same
    /// module. The d2i functions advance *p1 past the bytes they parse.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe openssl.rsa_st* d2i_RSAPublicKey(openssl.rsa_st** p0, byte** p1, int p2);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe openssl.rsa_st* d2i_RSAPrivateKey(openssl.rsa_st** p0, byte** p1, int p2);

    /// <summary>
    /// Returns the recovered length, or -1 on failure. Here p0 is the input length, p1 the input,
    /// p2 the output buffer and p3 the key; LoadLicenseAssembly passes a 2048-byte output buffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RSA_public_decrypt(int p0, byte* p1, byte* p2, openssl.rsa_st* p3, int p4);

    [DllImport("advapi32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegCloseKey(HKEY__* p0);

    /// <summary>
    /// The advapi32 calls return 0 (ERROR_SUCCESS) on success. A key opened here must be closed
    /// with RegCloseKey.
    /// </summary>
    [DllImport("advapi32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegOpenKeyExA(HKEY__* p0, sbyte* p1, uint p2, uint p3, HKEY__** p4);

    [DllImport("advapi32.dll",
        CallingConvention = CallingConvention.StdCall, SetLastError = true), MethodImpl(MethodImplOptions.Unmanaged),
     SuppressUnmanagedCodeSecurity]
    public static extern unsafe int RegQueryValueExA(HKEY__* p0, sbyte* p1, uint* p2, uint* p3, byte* p4, uint* p5);

    /// <summary>
    /// __native_dllmain_reason holds uint.MaxValue until a DllMain reason is recorded. As the next
    /// two checks read it, 1 is process attach and 0 is process detach.
    /// </summary>
    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainNotDefault() { return __native_dllmain_reason != uint.MaxValue; }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessAttach() { return __native_dllmain_reason == 1U; }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainProcessDetach() { return __native_dllmain_reason == 0U; }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsVcclritNotDefault() { return __native_vcclrit_reason != uint.MaxValue; }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool IsRuntimeNotInitialized()
    {
        // True when no DllMain reason has been recorded, when a vcclrit reason has been recorded,
        // or when the recorded reason is neither attach (1) nor detach (0), such as 2 or 3 for the
        // thread events.
        return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue ||
               (__native_dllmain_reason != 1U && __native_dllmain_reason != 0U);
    }

    /// <summary>
    /// Ignores the cookie and returns 0.
    /// </summary>
    internal static unsafe int ReturnZeroCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldRunStartup()
    {
        // Startup is needed in two cases. Either per-process initialization exists and has not
        // run, or native initialization exists, has not run, and the native startup state is still
        // uninitialized; all three of those native conditions must hold.
        return HasPerProcessInitialization() && !perProcessInitialized ||
               HasNativeInitialization() && !nativeInitialized && __native_startup_state == __enative_startup_state.uninitialized;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool GetStartupFlag() { return startupFlag; }

    internal static void ResetExitRegistered() { exitRegistered = 0; }

    internal static void ResetExitGuard() { exitGuard = 0; }

    internal static void ResetFlagD() { flagD = false; }

    internal static void ResetProgressStateL() { progressStateL = d.Progress.State.Uninitialized; }

    internal static void ResetProgressStateG() { progressStateG = d.Progress.State.Uninitialized; }

    internal static void ResetProgressStateO() { progressStateO = d.Progress.State.Uninitialized; }

    internal static void ResetProgressStateB() { progressState = d.Progress.State.Uninitialized; }

    internal static unsafe void InitializeDefaultAppDomain(d.LanguageSupport* support)
    {
        // Stores this stage's failure message in the support object's GC handle before the work
        // starts. An error reported from the handle, as InitializeModule does through
        // GetHandleString, then names this stage.
        SetHandleTarget((gcroot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        InitializeDefaultAppDomainInternal();
    }

    [DebuggerStepThrough]
    internal static unsafe void RegisterUnloadEvents(d.LanguageSupport* support)
    {
        // Same pattern: the message goes in first, then OnAppExit is registered through the native
        // RegisterUnloadHandler.
        SetHandleTarget((gcroot*)support, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUnloadHandler(new EventHandler(OnAppExit));
    }

    internal static void RunAppExitCallback() { _app_exit_callback(); }

    internal static unsafe int RunExitCleanup(void* cookie)
    {
        // Runs the exit callbacks, then clears the initialization flags. _cexit runs only when the
        // native CRT was started here; afterward the startup state returns to uninitialized, so
        // ShouldRunStartup can report startup as needed again.
        _exit_callback();
        perProcessInitialized = false;
        if (nativeCrtStarted)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.uninitialized;
            nativeCrtStarted = false;
        }
        nativeInitialized = false;
        return 0;
    }

    [PrePrepareMethod,
     ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static void OnAppExit(object source, EventArgs arguments)
    {
        // exitRegistered must be nonzero, and the exchange lets only the first caller in this
        // domain through: it sets exitGuard to 1 and sees the previous 0. A second call sees 1 and
        // returns.
        if (exitRegistered != 0 && Interlocked.Exchange(ref exitGuard, 1) == 0)
        {
            // The decrement happens before the callbacks. Only the domain that brings
            // loadedDomainCount from 1 to 0 tears down process-wide state, and it does so after
            // its own app-exit callbacks have run.
            bool isLast = Interlocked.Decrement(ref loadedDomainCount) == 0;
            _app_exit_callback();
            if (isLast)
            {
                UninitializeProcess();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
    internal static unsafe void HandleInitFailure(d.LanguageSupport* support, Exception innerException)
    {
        try
        {
            // Undoes the increment made in InitializeModule for a domain that failed later in
            // loading; without the decrement the count could not reach 0.
            bool isLast = Interlocked.Decrement(ref loadedDomainCount) == 0;
            RunAppExitCallback();
            if (isLast)
            {
                UninitializeProcess();
            }
        }
        catch (Exception ex)
        {
            // Passes both the original load exception and the cleanup failure to ChainException;
            // the cleanup failure is not rethrown here.
            ChainException(innerException, ex);
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success), DebuggerStepThrough]
    internal static unsafe void InitializeModule(d.LanguageSupport* support)
    {
        bool registered = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((gcroot*)support, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The empty try with a finally makes the increment and the registered flag run as one
            // step, because a thread abort is deferred while a finally block runs.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref loadedDomainCount);
                registered = true;
            }
            InitializeModuleInternal(support);
        }
        catch (Exception ex)
        {
            // registered is true only once the increment has happened, so HandleInitFailure undoes
            // exactly the increments that took place. A failure in SetHandleTarget, which comes
            // before the increment, skips it.
            if (registered)
            {
                HandleInitFailure(support, ex);
            }
            // Reports with the message of the last stage stored in the handle.
            ReportError(GetHandleString((gcroot*)support), ex);
        }
    }

    internal static unsafe d.LanguageSupport* InitHandleFromLanguage(d.LanguageSupport* support)
    {
        // Gives the support object a fresh handle with no target. This must come before
        // SetHandleTarget or GetHandleString, which read the handle back from the same four bytes.
        AllocEmptyHandle((gcroot*)support);
        return support;
    }

    internal static unsafe void FreeHandleFromLanguage(d.LanguageSupport* support) { FreeHandle((gcroot*)support); }

    [DebuggerStepThrough]
    internal static unsafe gcroot* AllocEmptyHandle(gcroot* handle)
    {
        // GCHandle.Alloc(null) makes a normal handle with no target. Its IntPtr is cut to 32 bits
        // and written into the first four bytes of the native object, so this layout assumes
        // 32-bit pointers.
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(int*)handle = (int)value;
        return handle;
    }

    [DebuggerStepThrough]
    internal static unsafe void FreeHandle(gcroot* handle)
    {
        // Rebuilds the GCHandle from the stored bits and frees it, then zeroes the slot so the
        // freed handle value is no longer kept.
        IntPtr value = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)value;
        gcHandle.Free();
        *(int*)handle = 0;
    }

    [DebuggerStepThrough]
    internal static unsafe gcroot* SetHandleTarget(gcroot* handle, string t)
    {
        IntPtr value = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)value;
        // Replaces the handle's target. The handle must already exist through AllocEmptyHandle or
        // AllocHandleWithTarget; converting a zero slot back to a GCHandle throws
        // InvalidOperationException.
        gcHandle.Target = t;
        return handle;
    }

    internal static unsafe string GetHandleString(gcroot* handle)
    {
        IntPtr value = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)value;
        // Casts the target back to string; InvalidCastException if any other type was stored.
        return (string)gcHandle.Target;
    }

    [SpecialName]
    internal static unsafe std._Container_base_aux* AssignContainerBase(std._Container_base_aux* target, std._Container_base_aux* source) { return target; }

    /// <summary>
    /// The message string of the native error object starts at byte offset 12 in its layout; both
    /// helpers read it through GetStringCStr.
    /// </summary>
    internal static unsafe sbyte* GetLogicErrorMessage(std.logic_error* error) { return GetStringCStr((std.basic_string*)((byte*)error + 12)); }

    internal static unsafe sbyte* GetRuntimeErrorMessage(std.runtime_error* error) { return GetStringCStr((std.basic_string*)((byte*)error + 12)); }

    internal static unsafe void _AtModuleExit_m(delegate*<void> pf)
    {
        // Any nonzero return from _atexit_m_appdomain aborts the process.
        if (_atexit_m_appdomain(pf) != 0)
        {
            abort();
        }
    }

    /// <summary>
    /// Node layout: the next pointer fills the first four bytes and the facet pointer the next
    /// four. This is the same 8-byte shape AddFacetToList allocates.
    /// </summary>
    internal static unsafe std._Fac_node* InitFacetNode(std._Fac_node* node, std._Fac_node* _Nextarg, std.locale.facet* _Facptrarg)
    {
        *(int*)node = (int)_Nextarg;
        *(int*)((byte*)node + 4) = (int)_Facptrarg;
        return node;
    }

    internal static unsafe void _Fac_tidy_m()
    {
        bool locked = false;
        int cookie = 0;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                // The slot call sits in the finally of an empty try, so it and the locked flag
                // cannot be separated by a thread abort. The outer finally releases the slot only
                // when locked is true.
                FreeFacetSlot(cookie);
                locked = true;
            }
            // Pops nodes off the head one at a time, reading the next pointer from the first four
            // bytes before the node is destroyed; the loop ends when the list is empty.
            while (facetListHead != null)
            {
                std._Fac_node* node = facetListHead;
                facetListHead = (std._Fac_node*)*(int*)facetListHead;
                DestroyFacetNode(node, 1u);
            }
        }
        finally
        {
            if (locked)
            {
                ReleaseFacetSlot(cookie);
            }
        }
    }

    internal static unsafe void* DestroyFacetNode(std._Fac_node* node, uint flags)
    {
        // Flag bit 1 decides whether the memory is also freed with delete; with the bit clear only
        // the destructor runs. The node pointer is returned either way.
        FacetNodeDestructor(node);
        if ((flags & 1u) != 0)
        {
            delete(node);
        }
        return (void*)node;
    }

    internal static unsafe void AddFacetToList(std.locale.facet* facet)
    {
        // The tidy routine is registered only when the list is empty, that is for the first facet
        // added or the first one after a tidy. One module-exit call then frees the whole list.
        if (facetListHead == null)
        {
            _AtModuleExit_m(&_Fac_tidy_m);
        }
        // Eight bytes hold a next pointer and a facet pointer. Each new node is pushed at the
        // head, so the list runs newest first.
        std._Fac_node* node = (std._Fac_node*)@new(8u);
        bool done = false;
        std._Fac_node* result;
        try
        {
            if (node != null)
            {
                *(int*)node = (int)facetListHead;
                *(int*)((byte*)node + 4) = (int)facet;
                result = node;
                done = true;
            }
            else
            {
                result = null;
                done = true;
            }
        }
        finally
        {
            // done is set on both branches of the try, so the delete in the finally runs only if
            // something in between threw.
            if (!done)
            {
                delete(node);
            }
        }
        facetListHead = result;
    }

    [SpecialName]
    internal static unsafe std.SwapSlotA* AssignAzObject(std.SwapSlotA* target, std.SwapSlotA* source) { return target; }

    [DebuggerStepThrough]
    internal static unsafe ValueType GetSharedValue()
    {
        // Returns the GCHandle rebuilt from tlsHandle, boxed as a ValueType, or null when no
        // handle address is stored.
        if (tlsHandle != null)
        {
            IntPtr value = new IntPtr(tlsHandle);
            return GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [DebuggerStepThrough]
    internal static unsafe void SetSharedValue(object value)
    {
        // Clears the stored handle address before the new value is stored through
        // SetSharedValueInternal.
        tlsHandle = null;
        SetSharedValueInternal(value);
    }

    [DebuggerStepThrough]
    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool HasSharedValue()
    {
        return GetSharedValueInternal() != null;
    }

    [DebuggerStepThrough]
    internal static unsafe void EnsureSharedValue()
    {
        // A fresh lock object is created, and the count set to 0, only when no value is present.
        // The count is then incremented either way, so two calls followed by two ReleaseSharedRef
        // calls go 1, 2, 1, 0, and the value is freed on the last.
        if (!HasSharedValue())
        {
            object value = new object();
            tlsHandle = null;
            SetSharedValueInternal(value);
            tlsRefCount = 0;
        }
        tlsRefCount++;
    }

    [DebuggerStepThrough]
    internal static void ReleaseSharedRef()
    {
        // Each release must match an earlier EnsureSharedValue; the value is freed only when the
        // count reaches exactly 0.
        tlsRefCount--;
        if (tlsRefCount == 0)
        {
            FreeSharedValueInternal();
        }
    }

    [DebuggerStepThrough]
    internal static void LockSharedValue()
    {
        // Must be paired with UnlockSharedValue on the same thread, and the shared object must
        // already exist, since Monitor.Enter throws on null.
        Monitor.Enter(GetSharedValueInternal());
    }

    [DebuggerStepThrough]
    internal static void UnlockSharedValue()
    {
        Monitor.Exit(GetSharedValueInternal());
    }

    [DebuggerStepThrough]
    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool TryLockSharedValue()
    {
        // Locks only when a shared value exists and reports whether it did, so a caller should
        // unlock only after a true result.
        bool locked = false;
        if (HasSharedValue())
        {
            Monitor.Enter(GetSharedValueInternal());
            locked = true;
        }
        return locked;
    }

    [DebuggerStepThrough]
    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool TryUnlockSharedValue()
    {
        // Mirror of TryLockSharedValue. Monitor.Exit throws SynchronizationLockException if this
        // thread does not hold the lock.
        bool unlocked = false;
        if (HasSharedValue())
        {
            Monitor.Exit(GetSharedValueInternal());
            unlocked = true;
        }
        return unlocked;
    }

    [DebuggerStepThrough]
    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureAndCheckShared()
    {
        // Takes a reference, creating the value if needed, then reports whether a value now
        // exists.
        EnsureSharedValue();
        return HasSharedValue();
    }

    [DebuggerStepThrough]
    internal static void ReleaseSharedRefAgain()
    {
        // Same counting rule as ReleaseSharedRef.
        tlsRefCount--;
        if (tlsRefCount == 0)
        {
            FreeSharedValueInternal();
        }
    }

    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        bool expected = true;
        int result = 0;
        // The exit list is set up only when a shared value exists. In that case 128 bytes of
        // unmanaged memory hold 32 four-byte entries, the start is stored encoded, the end equals
        // the start to mark an empty list, and 1 is returned. Otherwise nothing is allocated and 0
        // is returned.
        if (EnsureAndCheckShared() == expected)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32u;
            result = 1;
        }
        return result;
    }

    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool expected = true;
        // Same setup for the per-domain list, except that 1 is returned whether or not the list
        // was allocated.
        if (EnsureAndCheckShared() == expected)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(intPtr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle() { return typeof(d.ThisModule).Module.ModuleHandle; }

    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = GetThisModuleHandle();
        // The function-pointer value passed in is treated as a metadata token, resolved against
        // this module and turned into the method's native entry point. For example, token
        // 0x06000010 names method definition 16 of this module.
        RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
        IntPtr pointer = methodHandle.GetFunctionPointer();
        return (delegate*<void*>)pointer.ToPointer();
    }

    internal static unsafe byte* CopyBytesToNative(byte[] b)
    {
        int length = b.Length;
        // Returns AllocNative memory that the caller owns and must release. The length is not
        // stored with it, so callers keep their own; zero-length input still calls AllocNative(0).
        byte* ptr = (byte*)AllocNative((uint)length);
        int i = 0;
        while (i < length)
        {
            ptr[i] = b[i];
            i++;
        }
        return ptr;
    }

    internal static unsafe byte[] CopyBytesFromNative(byte* b, int size)
    {
        // Copies exactly size bytes, so b must point to at least that many readable bytes.
        byte[] array = new byte[size];
        int i = 0;
        while (i < size)
        {
            array[i] = b[i];
            i++;
        }
        return array;
    }

    internal static byte[] ConcatByteArrays(byte[] b1, byte[] b2)
    {
        // The result holds all of b1 followed by all of b2; {1,2} and {3} give {1,2,3}. Null on
        // either side throws.
        byte[] array = new byte[b1.Length + b2.Length];
        int i;
        for (i = 0; i < b1.Length; i++)
        {
            array[i] = b1[i];
        }
        int offset = 0;
        while (offset < b2.Length)
        {
            array[b1.Length + offset] = b2[offset];
            offset++;
        }
        return array;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool BytesEqual(byte[] b1, byte[] b2)
    {
        bool result;
        // Null on either side gives false, even when both are null. Otherwise the lengths must
        // match and every index must hold the same byte; the first mismatch returns at once.
        if (b1 == null || b2 == null)
        {
            result = false;
        }
        else if (b1.Length != b2.Length)
        {
            result = false;
        }
        else
        {
            int i = 0;
            while (i < b1.Length)
            {
                if (b1[i] != b2[i])
                {
                    result = false;
                    return result;
                }
                i++;
            }
            result = true;
        }
        return result;
    }

    internal static byte[] HexStringToBytes(string hexString)
    {
        string pair = null;
        // Integer division drops a trailing odd character, so "0A1" gives one byte, 0x0A. Each
        // pair is parsed as hex, so "G0" throws FormatException, and an empty string yields an
        // empty array.
        byte[] bytes = new byte[hexString.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
        {
            pair = hexString.Substring(i * 2, 2);
            bytes[i] = byte.Parse(pair, NumberStyles.HexNumber);
        }
        return bytes;
    }

    internal static byte[] DecodeProductKey(string id_string)
    {
        // Accepts the form EncodeProductKey produces: 'X', a one-character product id, then hex
        // for the remaining key bytes and a trailing checksum byte. Returns the key bytes with the
        // product byte restored at index 0, or null when the XOR of all bytes is not 0.
        bool hasProductId = false;
        byte productByte = 0;
        if ('X' == id_string[0])
        {
            hasProductId = true;
            productByte = (byte)id_string[1];
            // The first two characters are replaced by "00" so the hex pairs line up; the
            // resulting placeholder byte is then overwritten with the product character's code.
            id_string = "00" + id_string.Substring(2);
        }
        byte[] bytes = HexStringToBytes(id_string);
        if (hasProductId)
        {
            bytes[0] = productByte;
        }
        byte checksum = 0;
        for (int i = 0; i < bytes.Length; i++)
        {
            // Worked example: "X3123415" becomes "00123415", giving bytes {0x33,0x12,0x34,0x15}.
            // Their XOR 0x33^0x12^0x34^0x15 is 0, so the checksum byte 0x15 is dropped and
            // {0x33,0x12,0x34} is returned.
            checksum = (byte)(checksum ^ bytes[i]);
        }
        byte[] result;
        if (checksum != 0)
        {
            result = null;
        }
        else
        {
            Array.Resize<byte>(ref bytes, bytes.Length - 1);
            result = bytes;
        }
        return result;
    }

    internal static string EncodeProductKey(byte[] bytes, string productId)
    {
        string text = null;
        // A productId that is not exactly one character returns null before the caller's array is
        // touched.
        if (productId.Length != 1)
        {
            return null;
        }
        // Writes into the caller's array, so the caller sees the product byte at index 0
        // afterward. The checksum byte appended below makes the XOR of all bytes 0.
        bytes[0] = (byte)productId[0];
        byte checksum = 0;
        for (int i = 0; i < bytes.Length; i++)
        {
            checksum = (byte)(checksum ^ bytes[i]);
        }
        // Array.Resize allocates a new array, so the appended checksum does not reach the caller,
        // though the write to bytes[0] above does.
        Array.Resize<byte>(ref bytes, bytes.Length + 1);
        bytes[bytes.Length - 1] = checksum;
        text = BitConverter.ToString(bytes);
        text = text.Replace("-", "");
        // Example: {?,0x12,0x34} with "3" gives {0x33,0x12,0x34,0x15}, hex "33123415", and the
        // result "X3123415". The first hex pair is dropped because the product character already
        // carries it; a 32-byte hash gives 2 + 64 characters.
        return "X" + productId + text.Substring(2);
    }

    /// <summary>
    /// Encrypts with RijndaelManaged's default mode and padding and StreamWriter's default UTF-8
    /// encoding; AesDecryptString reverses it when given the same key and IV.
    /// </summary>
    internal static byte[] AesEncryptString(string plainText, byte[] key, byte[] iv)
    {
        RijndaelManaged rijndaelManaged = null;
        MemoryStream memoryStream = null;
        ICryptoTransform transform = null;
        CryptoStream cryptoStream = null;
        StreamWriter streamWriter = null;
        rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = key;
        rijndaelManaged.IV = iv;
        transform = rijndaelManaged.CreateEncryptor(rijndaelManaged.Key, rijndaelManaged.IV);
        memoryStream = new MemoryStream();
        cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        streamWriter = new StreamWriter(cryptoStream);
        streamWriter.Write(plainText);
        // Closing the writer flushes it and closes the CryptoStream, which writes the final padded
        // block. ToArray still works on the closed MemoryStream and returns all of the ciphertext.
        streamWriter.Close();
        cryptoStream.Close();
        memoryStream.Close();
        return memoryStream.ToArray();
    }

    internal static string AesDecryptString(byte[] cipherText, byte[] key, byte[] iv)
    {
        RijndaelManaged rijndaelManaged = null;
        ICryptoTransform transform = null;
        MemoryStream memoryStream = null;
        CryptoStream cryptoStream = null;
        StreamReader streamReader = null;
        string result = null;
        rijndaelManaged = new RijndaelManaged();
        rijndaelManaged.Key = key;
        rijndaelManaged.IV = iv;
        transform = rijndaelManaged.CreateDecryptor(rijndaelManaged.Key, rijndaelManaged.IV);
        memoryStream = new MemoryStream(cipherText);
        cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        streamReader = new StreamReader(cryptoStream);
        // A wrong key or IV, or truncated input, can surface here as a CryptographicException.
        result = streamReader.ReadToEnd();
        streamReader.Close();
        cryptoStream.Close();
        memoryStream.Close();
        return result;
    }

    internal static string ComputeMachineId(string productId)
    {
        // Hashes with SHA-256 a stream holding the Windows ProductId string followed by a
        // four-byte disk id. The ProductId comes from the CurrentVersion key, or from the Windows
        // NT key as a fallback. The 32-byte hash is encoded as a product key for productId.
        MemoryStream memoryStream = new MemoryStream();
        BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
        try
        {
            RegistryKey localMachine = Registry.LocalMachine;
            string windowsProductId = null;
            RegistryKey registryKey = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion");
            if (registryKey != null)
            {
                windowsProductId = (string)registryKey.GetValue("ProductId");
            }
            if (windowsProductId == null)
            {
                registryKey = localMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                if (registryKey != null)
                {
                    windowsProductId = (string)registryKey.GetValue("ProductId");
                }
            }
            if (windowsProductId == null)
            {
                Console.WriteLine("ERROR: Can't get ProductId");
            }
            // BinaryWriter writes the string with a length prefix. When no ProductId was found it
            // throws on null, the empty catch absorbs that, and the stream then holds only the
            // disk id.
            binaryWriter.Write(windowsProductId);
        }
        catch (Exception)
        {
        }
        try
        {
            // If no fixed drive is ready, the IOException is printed and the hash covers only what
            // was already written. With both parts missing, it is the hash of an empty stream.
            int diskId = getHardDriveComputerID();
            binaryWriter.Write(diskId);
        }
        catch (Exception ex)
        {
            Console.Write("DiskID error: ");
            Console.WriteLine(ex.Message);
        }
        SHA256Managed sha256 = new SHA256Managed();
        // Rewinds before hashing; without the Seek, ComputeHash would start at the end of the
        // stream and read nothing.
        memoryStream.Seek(0L, SeekOrigin.Begin);
        byte[] bytes = sha256.ComputeHash(memoryStream);
        return EncodeProductKey(bytes, productId);
    }

    internal static string ComputeDriveMachineId(string productId, sbyte driveLetter)
    {
        // The drive id for this letter with an empty salt is 64 hex characters, or 32 bytes,
        // encoded as a product key in the same way as ComputeMachineId.
        return EncodeProductKey(HexToBytes(ComputeDriveId(driveLetter, "")), productId);
    }

    internal static int getHardDriveComputerID()
    {
        // Uses the first fixed, ready drive in GetDrives order. The id is the first four bytes,
        // read by BitConverter.ToInt32, of SHA-256 over the format name joined with the size in
        // decimal, such as "NTFS" + 500105216000 giving "NTFS500105216000".
        DriveInfo[] drives = DriveInfo.GetDrives();
        for (int i = 0; i < drives.Length; i++)
        {
            if (drives[i].DriveType == DriveType.Fixed && drives[i].IsReady)
            {
                byte[] hash = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(drives[i].DriveFormat + drives[i].TotalSize));
                return BitConverter.ToInt32(hash, 0);
            }
        }
        throw new IOException("No fixed drive found");
    }

    // the drive whose root begins with this letter, case aside; null when there is none
    internal static DriveInfo FindDrive(char letter)
    {
        DriveInfo[] drives = DriveInfo.GetDrives();
        for (int i = 0; i < drives.Length; i++)
        {
            // Compares the first character of each root name, such as 'C' of "C:\", upper-cased
            // invariantly so that 'c' matches too.
            if (char.ToUpperInvariant(drives[i].Name[0]) == char.ToUpperInvariant(letter))
            {
                return drives[i];
            }
        }
        return null;
    }

    internal static string ComputeComputerId(string salt)
    {
        // Uses product id "3" for the machine key, then hashes that key string plus salt into 64
        // uppercase hex characters.
        string computerId = ComputeMachineId("3");
        return BytesToHex(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(computerId + salt)));
    }

    internal static string ComputeDriveId(sbyte driveLetter, string salt)
    {
        // A letter with no matching drive leaves drive null, and the property read throws
        // NullReferenceException. A drive that is not ready throws IOException from VolumeLabel.
        DriveInfo drive = FindDrive((char)driveLetter);
        string volumeData = drive.VolumeLabel + drive.DriveFormat + drive.TotalSize;
        return BytesToHex(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(volumeData + salt)));
    }

    /// <summary>
    /// Compiles code in memory as a library that references system.dll. All compiler errors are
    /// gathered into one exception message, one line per error with its line and column.
    /// </summary>
    internal static Assembly CompileSourceToAssembly(string code)
    {
        CodeDomProvider codeDomProvider = null;
        CompilerParameters compilerParameters = null;
        string[] sourceFiles = null;
        CompilerResults compilerResults = null;
        codeDomProvider = new CSharpCodeProvider();
        compilerParameters = new CompilerParameters();
        compilerParameters.GenerateExecutable = false;
        compilerParameters.GenerateInMemory = true;
        compilerParameters.ReferencedAssemblies.Add("system.dll");
        sourceFiles = new string[]
        {
            code
        };
        compilerResults = codeDomProvider.CompileAssemblyFromSource(compilerParameters, sourceFiles);
        if (compilerResults.Errors.HasErrors)
        {
            StringBuilder stringBuilder = new StringBuilder("Compiler Errors :\r\n");
            for (int i = 0; i < compilerResults.Errors.Count; i++)
            {
                CompilerError compilerError = compilerResults.Errors[i];
                stringBuilder.AppendFormat("Line {0},{1}\t: {2}\n", compilerError.Line, compilerError.Column, compilerError.ErrorText);
            }
            throw new Exception(stringBuilder.ToString());
        }
        return compilerResults.CompiledAssembly;
    }

    internal static object InvokeAssemblyMethod(Assembly assembly, string namespacename, string classname, string functionname, [MarshalAs(UnmanagedType.U1)] bool isstatic, object[] args)
    {
        object instance = null;
        Type type = null;
        object result = null;
        MethodInfo method = null;
        // For isstatic, the type is found by namespacename.classname and the method is invoked
        // with a null instance. Otherwise an instance is created through its public parameterless
        // constructor and the method is invoked on it. GetMethod by name alone throws
        // AmbiguousMatchException on overloads.
        if (isstatic)
        {
            type = assembly.GetType(namespacename + "." + classname);
        }
        else
        {
            instance = assembly.CreateInstance(namespacename + "." + classname);
            type = instance.GetType();
        }
        method = type.GetMethod(functionname);
        result = method.Invoke(instance, args);
        return result;
    }

    /// <summary>
    /// The sentry's ok flag is the byte at offset 4.
    /// </summary>
    [return : MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsSentryOk(std.basic_ostream.sentry* sentry) { return *((byte*)sentry + 4) != 0; }

    /// <summary>
    /// On a tie the left pointer is returned.
    /// </summary>
    internal static unsafe int* MaxPointer(int* _Left, int* _Right) { return (*_Left >= *_Right) ? _Left : _Right; }

    internal static unsafe sbyte* FindString(sbyte* _Str, sbyte* _SubStr) { return FindSubstring(_Str, _SubStr); }

    internal static unsafe int MessageBox(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
    {
        return MessageBoxA(hWnd, lpText, lpCaption, uType);
    }

    internal static unsafe void WriteConstantString(sbyte* entry, sbyte* @string)
    {
    }

    /// <summary>
    /// Reads a string starting at pos, first as hex pairs that each form a printable character,
    /// then as a plain copy of printable characters, and finally as empty. It then optionally swaps
    /// each adjacent pair and trims whitespace at both ends, all in place in buf.
    /// </summary>
    internal static unsafe sbyte* flipAndCodeBytes(sbyte* str, int pos, int flip, sbyte* buf)
    {
        int index;
        int valid = 0;
        int length = 0;
        *buf = 0;
        // A pos of 0 or less returns an empty string at once.
        if (pos <= 0)
        {
            return buf;
        }
        if (valid == 0)
        {
            sbyte digits = 0;
            valid = 1;
            length = 0;
            buf[length] = 0;
            for (index = pos; valid != 0 && str[index] != 0; index++)
            {
                sbyte c = (sbyte)tolower(str[index]);
                if (isspace(c) != 0)
                {
                    // Whitespace counts as the digit 0, so "3 " decodes like "30".
                    c = 48;
                }
                digits++;
                // Each character shifts the partial byte left four bits and adds its nibble, and
                // two digits complete a byte. For example, "3132" gives 0x31 and 0x32, which are
                // the characters '1' and '2'.
                buf[length] = (sbyte)(buf[length] << 4);
                if (c >= 48 && c <= 57)
                {
                    buf[length] = (sbyte)(buf[length] | (byte)(c - 48));
                }
                else if (c >= 97 && c <= 102)
                {
                    buf[length] = (sbyte)(buf[length] | (byte)(c - 97 + 10));
                }
                else
                {
                    valid = 0;
                    break;
                }
                if (digits == 2)
                {
                    // A finished byte that is non-negative and not printable rejects the hex
                    // reading. Bytes at 0x80 and above are negative as sbyte and skip this test.
                    if (buf[length] >= 0 && isprint(buf[length]) == 0)
                    {
                        valid = 0;
                        break;
                    }
                    length++;
                    digits = 0;
                    buf[length] = 0;
                }
            }
        }
        if (valid == 0)
        {
            valid = 1;
            length = 0;
            // Fallback that copies characters verbatim from pos and gives up entirely on the first
            // non-printable one.
            for (index = pos; valid != 0 && str[index] != 0; index++)
            {
                sbyte c = str[index];
                if (isprint(c) == 0)
                {
                    valid = 0;
                    break;
                }
                buf[length] = c;
                length++;
            }
        }
        if (valid == 0)
        {
            length = 0;
        }
        buf[length] = 0;
        // With flip set, each pair of characters is swapped, so "BADC" becomes "ABCD".
        if (flip != 0)
        {
            for (valid = 0; valid < length; valid += 2)
            {
                sbyte swap = buf[valid];
                buf[valid] = buf[valid + 1];
                buf[valid + 1] = swap;
            }
        }
        // first and last mark the first and last non-whitespace positions. The span between them
        // is moved to the start of buf and terminated, so "  AB  " becomes "AB"; an all-whitespace
        // buffer keeps first at -1 and is left unchanged.
        int last = -1;
        int first = last;
        for (length = 0; buf[length] != 0; length++)
        {
            if (isspace(buf[length]) == 0)
            {
                if (first < 0)
                {
                    first = length;
                }
                last = length;
            }
        }
        if (first >= 0 && last >= 0)
        {
            for (length = first; length <= last && buf[length] != 0; length++)
            {
                buf[length - first] = buf[length];
            }
            buf[length - first] = 0;
        }
        return buf;
    }

    internal static unsafe int DoIDENTIFY(void* hPhysicalDriveIOCTL, _SENDCMDINPARAMS* pSCIP, _SENDCMDOUTPARAMS* pSCOP, byte bIDCmd, byte bDriveNum, uint* lpcbBytesReturned)
    {
        *(int*)pSCIP = 512;
        *((sbyte*)pSCIP + 4) = 0;
        *((sbyte*)pSCIP + 5) = 1;
        *((sbyte*)pSCIP + 7) = 0;
        *((sbyte*)pSCIP + 8) = 0;
        *((sbyte*)pSCIP + 9) = (sbyte)((bDriveNum & 1) << 4 | 160);
        *((byte*)pSCIP + 10) = bIDCmd;
        *((byte*)pSCIP + 12) = bDriveNum;
        *(int*)pSCIP = 512;
        // Sends the command block filled above (the size field, fixed field values, the
        // drive-select bit taken from bit 0 of bDriveNum, the command byte bIDCmd and the drive
        // number) as one synchronous call, with a 32-byte input and a 528-byte output buffer.
        // Nonzero means success.
        int result = DeviceIoControl(hPhysicalDriveIOCTL, 508040u, (void*)pSCIP, 32u, (void*)pSCOP, 528u, lpcbBytesReturned, null);
        return result;
    }

    internal static unsafe sbyte* ConvertToString(uint* diskdata, int firstIndex, int lastIndex, sbyte* buf)
    {
        int position = 0;
        // Each 16-bit word from firstIndex through lastIndex yields two characters, high byte
        // first, so 0x4142 gives "AB". buf needs room for 2*(lastIndex-firstIndex+1)+1 bytes.
        for (int index = firstIndex; index <= lastIndex; index++)
        {
            buf[position] = (sbyte)(diskdata[index] / 256u);
            position++;
            buf[position] = (sbyte)(diskdata[index] % 256u);
            position++;
        }
        buf[position] = 0;
        // Trailing whitespace is cleared from the end backward, but the first character is always
        // kept.
        for (int index = position - 1; index > 0 && isspace(buf[index]) != 0; index--)
        {
            buf[index] = 0;
        }
        return buf;
    }

    [STAThread]
    internal static int Main(string[] args)
    {
        // Visual styles and text rendering defaults must be set before the first window is
        // created. Run blocks until the form closes, and then Main returns 0.
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        Application.Run(new LicenseUpgrader.Form1());
        return 0;
    }

    internal static unsafe gcroot* AllocHandleWithTarget(gcroot* handle, string t)
    {
        // Like AllocEmptyHandle, but with the string as the target from the start.
        IntPtr value = (IntPtr)GCHandle.Alloc(t);
        *(int*)handle = (int)value;
        return handle;
    }

    internal static unsafe string GetHandleTarget(gcroot* handle)
    {
        IntPtr value = new IntPtr(*(int*)handle);
        GCHandle gcHandle = (GCHandle)value;
        return (string)gcHandle.Target;
    }

    internal static void PrintBytes(byte[] ba)
    {
        for (int i = 0; i < ba.Length; i++)
        {
            // Prints each byte in decimal followed by a space, then ends the line.
            Console.Write(ba[i]);
            Console.Write(" ");
        }
        Console.WriteLine();
    }

    internal static unsafe byte* CopyBytesToNativeAlloc(byte[] b)
    {
        int length = b.Length;
        // Same behavior as CopyBytesToNative; the caller owns and frees the memory.
        byte* ptr = (byte*)AllocNative((uint)length);
        for (int i = 0; i < length; i++)
        {
            ptr[i] = b[i];
        }
        return ptr;
    }

    internal static unsafe byte[] CopyNativeToBytes(byte* b, int size)
    {
        byte[] array = new byte[size];
        for (int i = 0; i < size; i++)
        {
            array[i] = b[i];
        }
        return array;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool BytesEqualChecked(byte[] b1, byte[] b2)
    {
        // Same rules as BytesEqual: null on either side gives false.
        if (b1 == null || b2 == null)
        {
            return false;
        }
        int length = b1.Length;
        if (length != b2.Length)
        {
            return false;
        }
        for (int i = 0; i < length; i++)
        {
            if (b1[i] != b2[i])
            {
                return false;
            }
        }
        return true;
    }

    internal static byte[] HexToBytes(string hexString)
    {
        // Same parsing as HexStringToBytes: an odd trailing character is dropped and non-hex pairs
        // throw.
        byte[] array = new byte[hexString.Length / 2];
        for (int i = 0; i < array.Length; i++)
        {
            string pair = hexString.Substring(i * 2, 2);
            array[i] = byte.Parse(pair, NumberStyles.HexNumber);
        }
        return array;
    }

    internal static string BytesToHex(byte[] bytes)
    {
        // Uppercase hex with no separators, so {0x0A,0xFF} gives "0AFF".
        return BitConverter.ToString(bytes).Replace("-", "");
    }

    internal static byte ComputeChecksumByte(string s)
    {
        // MD5 over the UTF-16 little-endian bytes of s, folded by XOR into one byte. Registration
        // IDs carry this byte as two hex digits.
        byte[] hash = MD5.Create().ComputeHash(Encoding.Unicode.GetBytes(s));
        byte checksum = 0;
        for (int i = 0; i < hash.Length; i++)
        {
            checksum = (byte)(hash[i] ^ checksum);
        }
        return checksum;
    }

    internal static byte[] ConcatBytes(byte[] b1, byte[] b2)
    {
        // Same result as ConcatByteArrays: b1 followed by b2.
        byte[] array = new byte[b2.Length + b1.Length];
        for (int i = 0; i < b1.Length; i++)
        {
            array[i] = b1[i];
        }
        for (int j = 0; j < b2.Length; j++)
        {
            array[b1.Length + j] = b2[j];
        }
        return array;
    }

    [return : MarshalAs(UnmanagedType.U1)]
    internal static bool ValidateRegistrationChecksum(string regId)
    {
        // Only a 66-character string starting with 'Y' is checked. Its last two characters must
        // equal, ignoring case, the X2 hex of ComputeChecksumByte over the first 64; any other
        // input returns false.
        if (!string.IsNullOrEmpty(regId) && regId.Length == 66 && 'Y' == regId[0])
        {
            string expected = regId.Substring(regId.Length - 2);
            byte checksum = ComputeChecksumByte(regId.Substring(0, regId.Length - 2));
            string actual = checksum.ToString("X2");
            return 0 == string.Compare(actual, expected, true);
        }
        return false;
    }

    internal static byte[] DecodeRegistrationId(string regId)
    {
        if (!string.IsNullOrEmpty(regId) && regId.Length == 66 && 'Y' == regId[0])
        {
            if (!ValidateRegistrationChecksum(regId))
            {
                throw new Exception("Checksum mismatch. Registration ID is invalid.");
            }
            // The first six characters become bytes through Encoding.Default, which is six bytes
            // for ASCII text. The remaining 60 characters, checksum included, parse as hex into 30
            // bytes, giving 36 bytes in total. LoadLicenseAssembly hashes this array.
            string hexString = regId.Substring(6, regId.Length - 6);
            byte[] header = Encoding.Default.GetBytes(regId.Substring(0, 6));
            byte[] body = HexToBytes(hexString);
            return ConcatBytes(header, body);
        }
        throw new Exception("Registration ID is invalid");
    }

    internal static string BuildRegistrationId([MarshalAs(UnmanagedType.U1)] bool driveOnly, string productName3, string productVersion1, string salt, sbyte driveLetter)
    {
        // Builds "Y", then 'U' for a drive-bound or 'C' for a computer-bound ID, the two product
        // strings, and a 64-character hex SHA-256 id. The whole is cut to 64 characters and a
        // two-hex-digit checksum is appended, giving the 66 characters that
        // ValidateRegistrationChecksum accepts.
        string text = "Y";
        if (driveOnly)
        {
            text += "U";
        }
        else
        {
            text += "C";
        }
        text += productName3 + productVersion1;
        if (driveOnly)
        {
            if (0 == driveLetter)
            {
                // A zero letter means the drive holding this program's base directory, such as 'C'
                // for a base directory under "C:\".
                driveLetter = (sbyte)AppDomain.CurrentDomain.BaseDirectory[0];
            }
            string driveId = ComputeDriveId(driveLetter, salt);
            text += driveId;
        }
        else
        {
            string computerId = ComputeComputerId(salt);
            text += computerId;
        }
        // Truncation keeps the prefix and drops the tail of the hash. With a 3-character and a
        // 1-character product string the prefix is six characters, which is the span
        // DecodeRegistrationId splits off as text.
        text = text.Substring(0, 64);
        byte checksum = ComputeChecksumByte(text);
        return text + checksum.ToString("X2");
    }

    internal static Assembly CompileWithProvider(CodeDomProvider compiler, string code)
    {
        // Same compile settings and error report as CompileSourceToAssembly, but with the caller's
        // provider.
        CompilerParameters compilerParameters = new CompilerParameters();
        compilerParameters.GenerateExecutable = false;
        compilerParameters.GenerateInMemory = true;
        compilerParameters.ReferencedAssemblies.Add("system.dll");
        string[] sourceFiles = new string[]
        {
            code
        };
        CompilerResults compilerResults = compiler.CompileAssemblyFromSource(compilerParameters, sourceFiles);
        if (compilerResults.Errors.HasErrors)
        {
            StringBuilder stringBuilder = new StringBuilder("Compiler Errors :\r\n");
            for (int i = 0; i < compilerResults.Errors.Count; i++)
            {
                CompilerError compilerError = compilerResults.Errors[i];
                stringBuilder.AppendFormat("Line {0},{1}\t: {2}\n", compilerError.Line, compilerError.Column, compilerError.ErrorText);
            }
            throw new Exception(stringBuilder.ToString());
        }
        return compilerResults.CompiledAssembly;
    }

    internal static Assembly CompileWithCSharp(string code)
    {
        CSharpCodeProvider csharpCodeProvider = new CSharpCodeProvider();
        return CompileWithProvider(csharpCodeProvider, code);
    }

    internal static object DeserializeEncrypted(RijndaelManaged aes, byte[] encrypted)
    {
        ICryptoTransform transform = aes.CreateDecryptor(aes.Key, aes.IV);
        MemoryStream memoryStream = new MemoryStream(encrypted);
        CryptoStream serializationStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // Decrypts the stream and deserializes one object. The binder refuses every type except
        // string, so a successful call returns a string.
        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Full;
        binaryFormatter.Binder = new StringOnlyBinder();
        object result = binaryFormatter.Deserialize(serializationStream);
        memoryStream.Close();
        serializationStream.Close();
        return result;
    }

    private sealed class StringOnlyBinder : SerializationBinder
    {
        /// <summary>
        /// Rejects every type except System.String, throwing SerializationException that names the
        /// type.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            if (typeName == typeof(string).FullName)
            {
                return typeof(string);
            }
            throw new SerializationException("Unexpected type in license data: " + typeName);
        }
    }

    internal static unsafe Assembly LoadLicenseAssembly(string licenseFilename, string regId, string publicKeyFilename)
    {
        // An empty or null regId returns null before the file is opened.
        if (string.IsNullOrEmpty(regId))
        {
            return null;
        }
        FileStream fileStream = null;
        try
        {
            fileStream = new FileStream(licenseFilename, FileMode.Open, FileAccess.Read);
        }
        catch (Exception ex)
        {
            // Any open failure, whatever its kind, is rethrown as FileNotFoundException carrying
            // the original exception text.
            throw new FileNotFoundException("Could not open license file: " + Environment.NewLine + ex.ToString());
        }
        if (fileStream != null)
        {
            try
            {
                BinaryReader binaryReader = new BinaryReader(fileStream);
                // The file is six blocks, each a 32-bit length followed by that many bytes. The
                // first block is a hash, the third the RSA-encrypted key material, and the fourth
                // the encrypted source.
                int hashLength = binaryReader.ReadInt32();
                byte[] hardwareHash = binaryReader.ReadBytes(hashLength);
                int secondLength = binaryReader.ReadInt32();
                byte[] secondBlock = binaryReader.ReadBytes(secondLength);
                int keyLength = binaryReader.ReadInt32();
                byte* encryptedKey = CopyBytesToNativeAlloc(binaryReader.ReadBytes(keyLength));
                int codeLength = binaryReader.ReadInt32();
                byte[] encryptedCode = binaryReader.ReadBytes(codeLength);
                int fifthLength = binaryReader.ReadInt32();
                byte[] fifthBlock = binaryReader.ReadBytes(fifthLength);
                int sixthLength = binaryReader.ReadInt32();
                byte[] sixthBlock = binaryReader.ReadBytes(sixthLength);
                fileStream.Close();
                byte[] registration = DecodeRegistrationId(regId);
                // The hardware check runs before any decryption. The first block must equal
                // SHA-256 of the 36 bytes decoded from regId, so a license made for another
                // registration ID fails here.
                if (!BytesEqualChecked(new SHA256Managed().ComputeHash(registration), hardwareHash))
                {
                    throw new Exception("The license is not valid for this computer hardware");
                }
                openssl.rsa_st* publicKey = rt(publicKeyFilename, false);
                // A 2048-byte buffer for the recovered data, freed on both error paths below and
                // after the copy.
                byte* decrypted = (byte*)AllocNative(2048u);
                int decryptedLength = RSA_public_decrypt(keyLength, encryptedKey, decrypted, publicKey, 1);
                if (decryptedLength < 0)
                {
                    FreeNative(decrypted);
                    throw new Exception("Could not decrypt with RSA");
                }
                // Exactly 48 recovered bytes are required; after derivation with the registration
                // bytes they split into a 32-byte AES key and a 16-byte IV.
                if (decryptedLength != 48)
                {
                    FreeNative(decrypted);
                    throw new Exception("Error decrypting with RSA");
                }
                byte[] keyMaterial = CopyNativeToBytes(decrypted, 48);
                FreeNative(decrypted);
                byte[] keyAndIv = rk(keyMaterial, registration);
                byte[] key = new byte[32];
                Array.ConstrainedCopy(keyAndIv, 0, key, 0, 32);
                byte[] iv = new byte[16];
                Array.ConstrainedCopy(keyAndIv, 32, iv, 0, 16);
                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                rijndaelManaged.Key = key;
                rijndaelManaged.IV = iv;
                // The decrypted string is C# source, compiled in memory; the caller then looks up
                // and invokes methods in the returned assembly.
                return CompileWithCSharp((string)DeserializeEncrypted(rijndaelManaged, encryptedCode));
            }
            finally
            {
                // This Close also runs after the earlier one and on every exception; closing an
                // already-closed FileStream does nothing.
                fileStream.Close();
            }
        }
        return null;
    }

    internal static object InvokeMethodOrThrow(Assembly assembly, string namespacename, string classname, string functionname, [MarshalAs(UnmanagedType.U1)] bool isstatic, object[] args)
    {
        object instance = null;
        Type type = null;
        if (isstatic)
        {
            type = assembly.GetType(namespacename + "." + classname);
        }
        else
        {
            instance = assembly.CreateInstance(namespacename + "." + classname);
            // CreateInstance returns null for an unknown name, which leaves type null. The caller
            // then gets NotImplementedException naming the function, as for a missing static type.
            type = instance?.GetType();
        }
        if (type == null)
        {
            throw new NotImplementedException(functionname + " not found.");
        }
        MethodInfo method = type.GetMethod(functionname);
        return method.Invoke(instance, args);
    }

    internal static unsafe string ReadRegistryString(HKEY__* inHive, std.basic_string* inKeyName, std.basic_string* inPropertyName)
    {
        // Reads from the 64-bit registry view; ReadRegistryStringWow reads the 32-bit view of the
        // same key.
        return ReadRegistryStringInView(inHive, inKeyName, protection.RegSAM.WOW64_64Key, inPropertyName);
    }

    internal static unsafe string ReadRegistryStringWow(HKEY__* inHive, std.basic_string* inKeyName, std.basic_string* inPropertyName)
    {
        return ReadRegistryStringInView(inHive, inKeyName, protection.RegSAM.WOW64_32Key, inPropertyName);
    }
}
