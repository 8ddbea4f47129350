// The native types of the C++/CLI module that Module1 names. Module1 uses them only through
// pointers, so each is empty here; their layout is the native code's own.

namespace std
{
    internal struct basic_string { }

    internal struct exception { }

    internal struct ios_base { }

    internal struct basic_ostream
    {
        internal struct sentry { }
    }

    internal struct basic_ios { }

    internal struct basic_streambuf { }

    internal struct SwapSlotA { }

    internal struct SwapSlotB { }

    internal struct _Container_base_aux { }

    internal struct logic_error { }

    internal struct runtime_error { }

    internal struct _Fac_node { }

    internal struct locale
    {
        internal struct facet { }
    }
}

namespace d
{
    internal struct LanguageSupport { }

    internal class ThisModule { }

    internal struct Progress
    {
        internal enum State
        {
            Uninitialized
        }
    }
}

namespace openssl
{
    internal struct rsa_st { }
}

namespace protection
{
    // the Windows KEY_WOW64 flags, added to a registry access mask
    internal enum RegSAM : uint
    {
        WOW64_64Key = 0x0100,
        WOW64_32Key = 0x0200
    }
}

internal struct gcroot { }

internal struct HKEY__ { }

internal struct HWND__ { }

internal struct _EXCEPTION_POINTERS { }

internal struct _GUID { }

internal struct _IP_ADAPTER_INFO { }

internal struct _OSVERSIONINFOA { }

internal struct _OVERLAPPED { }

internal struct _SECURITY_ATTRIBUTES { }

internal struct _SENDCMDINPARAMS { }

internal struct _SENDCMDOUTPARAMS { }

internal struct _SP_DEVICE_INTERFACE_DATA { }

internal struct _SP_DEVICE_INTERFACE_DETAIL_DATA_A { }

internal struct _SP_DEVINFO_DATA { }

internal struct _SYSTEM_INFO { }
