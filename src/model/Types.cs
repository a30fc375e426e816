using System.Runtime.InteropServices;

// A file name: a wide string.
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct FileName
{
}

namespace std
{
    // A wide string: up to 7 chars inline or a heap pointer, then length, capacity and allocator.
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    internal struct gj
    {
    }

    // A list of wide strings: first, last, end.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct afl
    {
    }

    // An iterator of gj.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct afi
    {
    }

    // An iterator of FileName.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct ada
    {
    }

    // An iterator of char.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct qf
    {
    }

    // A pair of char pointers.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct afz
    {
    }

    // The allocator of FileName.
    internal struct adu
    {
    }

    // The allocator of gj.
    internal struct afm
    {
    }

    internal struct _Container_base0
    {
    }

    internal struct _Nonscalar_ptr_iterator_tag
    {
    }

    internal struct _Scalar_ptr_iterator_tag
    {
    }

    internal struct random_access_iterator_tag
    {
    }
}

namespace boost
{
    // A finder function: vtable pointer, then a 24-byte function buffer.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct afw
    {
    }

    // An iterator: an afr, then an afg.
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct afs
    {
    }

    // An iterator: an afr.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct aft
    {
    }

    // An iterator range: two 32-bit words.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct afq
    {
    }
}

namespace boost.algorithm
{
    // A split iterator: its finder function.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct afr
    {
    }
}

namespace boost.algorithm.detail
{
    // A finder function, laid out as boost.afw.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct afv
    {
    }

    // A character set: 8 chars inline or a heap pointer, then its size.
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct afp
    {
    }

    internal struct afg
    {
    }
}

namespace boost.detail
{
    internal struct afy
    {
    }
}

namespace boost.detail.function
{
    // A function's vtable: manager, invoker.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct afx
    {
    }
}
