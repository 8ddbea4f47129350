/*
 * Holds the per-process start-up and exit state that the C++ runtime reads and writes, and
 * declares the runtime's natives as unmanaged methods whose bodies are native code in this same
 * module. It also adds three helpers. rt parses an RSA key from a DER file, rk mixes two byte
 * arrays into 48 bytes, and ReadRegistryStringInView reads a string value from a chosen 32- or
 * 64-bit registry view. rt and ReadRegistryStringInView both copy into native memory and free it
 * before they return.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

// The C++ runtime's state and natives that Module1's start-up and exit helpers use, and the
// module's own key and registry helpers of LoadLicenseAssembly and ReadRegistryString(Wow).
internal partial class Module1
{
    internal enum __enative_startup_state
    {
        uninitialized
    }

    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one fixed memory address, so native
    /// code can use a pointer to it.
    /// </summary>
    [FixedAddressValueType]
    internal static uint __native_dllmain_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static uint __native_vcclrit_reason = uint.MaxValue;

    [FixedAddressValueType]
    internal static __enative_startup_state __native_startup_state;

    [FixedAddressValueType]
    internal static bool perProcessInitialized;

    [FixedAddressValueType]
    internal static bool nativeInitialized;

    [FixedAddressValueType]
    internal static bool startupFlag;

    [FixedAddressValueType]
    internal static bool nativeCrtStarted;

    [FixedAddressValueType]
    internal static int loadedDomainCount;

    [FixedAddressValueType]
    internal static unsafe std._Fac_node* facetListHead;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_m;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_m;

    [FixedAddressValueType]
    internal static uint __exit_list_size_m;

    /// <summary>
    /// MethodImplOptions.Unmanaged binds each extern to a native body without DllImport.
    /// SuppressUnmanagedCodeSecurity skips the unmanaged-code permission check on each call, and
    /// MarshalAs U1 reads a one-byte C++ bool as the result.
    /// </summary>
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [return : MarshalAs(UnmanagedType.U1)]
    public static extern bool HasPerProcessInitialization();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    [return : MarshalAs(UnmanagedType.U1)]
    public static extern bool HasNativeInitialization();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void InitializeDefaultAppDomainInternal();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void UninitializeProcess();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void InitializeModuleInternal(d.LanguageSupport* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void _app_exit_callback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void _exit_callback();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe int _atexit_m_appdomain(delegate*<void> p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern unsafe void FacetNodeDestructor(std._Fac_node* p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern object GetSharedValueInternal();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void FreeSharedValueInternal();

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public static extern void SetSharedValueInternal(object p0);

    /// <summary>
    /// Returns a new RSA key owned by the caller, or null when OpenSSL's d2i call cannot parse the
    /// bytes. A missing file throws from File.ReadAllBytes before any native memory is allocated.
    /// </summary>
    internal static unsafe openssl.rsa_st* rt(string keyFilename, [MarshalAs(UnmanagedType.U1)] bool isPrivate)
    {
        byte[] der = File.ReadAllBytes(keyFilename);
        byte* keyData = CopyBytesToNative(der);
        // d2i moves the pointer it is given past the bytes it consumed, so it gets this copy and
        // keyData still marks the block's start for FreeNative.
        byte* cursor = keyData;
        openssl.rsa_st* key;
        if (isPrivate)
        {
            key = d2i_RSAPrivateKey(null, &cursor, der.Length);
        }
        else
        {
            key = d2i_RSAPublicKey(null, &cursor, der.Length);
        }
        // The parsed key holds its own copy of the numbers, so the DER buffer can be released
        // here.
        FreeNative(keyData);
        return key;
    }

    /// <summary>
    /// Result byte i is keyMaterial[i] XOR registration[i % registration.Length], so a short
    /// registration repeats. For example, with 16 registration bytes, i = 20 uses registration[4].
    /// keyMaterial shorter than 48 bytes throws IndexOutOfRangeException, and an empty registration
    /// throws DivideByZeroException.
    /// </summary>
    internal static byte[] rk(byte[] keyMaterial, byte[] registration)
    {
        byte[] keyAndIv = new byte[48];
        for (int i = 0; i < keyAndIv.Length; i++)
        {
            keyAndIv[i] = (byte)(keyMaterial[i] ^ registration[i % registration.Length]);
        }
        return keyAndIv;
    }

    /// <summary>
    /// Returns null when the key cannot be opened or either query fails. Once the key is open, it
    /// is closed on both paths.
    /// </summary>
    internal static unsafe string ReadRegistryStringInView(HKEY__* hive, std.basic_string* keyName, protection.RegSAM view, std.basic_string* valueName)
    {
        // 0x20019 is the Windows KEY_READ mask; OR-ing the view adds 0x100 (64-bit) or 0x200
        // (32-bit).
        const uint KEY_READ = 0x20019u;
        HKEY__* key = null;
        if (RegOpenKeyExA(hive, GetStringCStr(keyName), 0u, KEY_READ | (uint)view, &key) != 0)
        {
            return null;
        }
        string result = null;
        sbyte* name = GetStringCStr(valueName);
        uint size = 0u;
        // The first query passes no buffer and only learns the value's size in bytes. The second
        // query fills a buffer one byte larger.
        if (RegQueryValueExA(key, name, null, null, null, &size) == 0)
        {
            byte* data = (byte*)AllocNative(size + 1u);
            if (RegQueryValueExA(key, name, null, null, data, &size) == 0)
            {
                // Stored strings need not end in a zero byte, so one is added; new string then
                // reads ANSI bytes up to the first zero.
                data[size] = 0;
                result = new string((sbyte*)data);
            }
            FreeNative(data);
        }
        RegCloseKey(key);
        return result;
    }
}
