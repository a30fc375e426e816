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
    internal struct wstring
    {
    }

    // A list of wide strings: first, last, end.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct wstring_vector
    {
    }

    // An iterator of wstring.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct wstring_vector_iterator
    {
    }

    // An iterator of FileName.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct file_name_iterator
    {
    }

    // An iterator of char.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct char_iterator
    {
    }

    // A pair of char pointers.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct char_pointer_pair
    {
    }

    // The allocator of FileName.
    internal struct file_name_allocator
    {
    }

    // The allocator of wstring.
    internal struct wstring_allocator
    {
    }

    /// <summary>
    /// Has no fields, and SwapContainerBases does nothing with it.
    /// </summary>
    internal struct _Container_base0
    {
    }

    /// <summary>
    /// Only selects an overload of UninitializedFillN and UninitializedCopy. The value passed in is
    /// never read.
    /// </summary>
    internal struct _Nonscalar_ptr_iterator_tag
    {
    }

    /// <summary>
    /// Has no fields, like the other tag types here.
    /// </summary>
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
    internal struct finder_function
    {
    }

    // An iterator: a split_iterator, then a transform_functor.
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct transform_iterator
    {
    }

    // An iterator: a split_iterator.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct split_iterator_adaptor
    {
    }

    // An iterator range: two 32-bit words.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct iterator_range
    {
    }
}

namespace boost.algorithm
{
    // A split iterator: its finder function.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct split_iterator
    {
    }
}

namespace boost.algorithm.detail
{
    // A finder function, laid out as boost.finder_function.
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct finder_function
    {
    }

    // A character set: 8 chars inline or a heap pointer, then its size.
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct character_set
    {
    }

    /// <summary>
    /// In a transform_iterator it follows the 32-byte split_iterator, starting at byte 32.
    /// </summary>
    internal struct transform_functor
    {
    }
}

namespace boost.detail
{
    internal struct traversal_category
    {
    }
}

namespace boost.detail.function
{
    // A function's vtable: manager, invoker.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct vtable
    {
    }
}
