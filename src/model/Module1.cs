/*
 * Implements the native-layout helpers behind the wide-string list and the split iterator. A
 * string keeps its chars inline below SmallBufferSize capacity or behind a heap pointer. It is
 * read through StringChars, assigned with reuse of its buffer when that fits, and copy-constructed
 * in runs. The three-pointer list grows by moving into larger storage and is released element by
 * element. Char ranges are sorted by a budgeted introsort with heap and insertion fallbacks and
 * searched by lower bound. Finder functions are copied or cleared according to a tagged vtable
 * word.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    internal static unsafe void delete(void* _Ptr)
    {
        NativeMemory.Free(_Ptr);
    }

    internal static unsafe void delete(void* _Ptr, void* _Where)
    {
    }

    internal static unsafe void FreeStorage(void* _Ptr)
    {
        delete(_Ptr);
    }

    internal static unsafe void memmove(void* _Dest, void* _Src, uint _Count)
    {
        NativeMemory.Copy(_Src, _Dest, _Count);
    }

    /// <summary>
    /// Raw storage for _Count strings of StringSize bytes each; nothing is constructed in it.
    /// </summary>
    internal static unsafe std.wstring* AllocateStrings(uint _Count, int unused)
    {
        return (std.wstring*)NativeMemory.Alloc(_Count, StringSize);
    }

    /// <summary>
    /// A capacity at or above SmallBufferSize means the first field is a heap pointer; below it,
    /// the chars sit inline at the start of the struct itself.
    /// </summary>
    internal static unsafe char* StringChars(std.wstring* str)
    {
        if (SmallBufferSize <= *(uint*)((byte*)str + StringCapacityOffset))
        {
            return *(char**)str;
        }
        return (char*)str;
    }

    /// <summary>
    /// Copies at most _Count chars of _Right from _Roff on. A buffer whose capacity fits is reused,
    /// so capacity never shrinks: "1234567" into an 8-capacity string keeps 8. Otherwise length + 1
    /// chars are allocated, and any old heap buffer is freed after the copy. Capacity then becomes
    /// the exact length, e.g. 24 for a 24-char name.
    /// </summary>
    internal static unsafe std.wstring* AssignSubstring(std.wstring* str, std.wstring* _Right, uint _Roff, uint _Count)
    {
        uint length = *(uint*)((byte*)_Right + StringLengthOffset) - _Roff;
        if (_Count < length)
        {
            length = _Count;
        }
        uint* capacity = (uint*)((byte*)str + StringCapacityOffset);
        char* chars = StringChars(str);
        if (*capacity < length)
        {
            chars = (char*)NativeMemory.Alloc(length + 1u, sizeof(char));
        }
        memmove(chars, StringChars(_Right) + _Roff, length * sizeof(char));
        if (chars != StringChars(str))
        {
            if (SmallBufferSize <= *capacity)
            {
                delete(*(void**)str);
            }
            *(char**)str = chars;
            *capacity = length;
        }
        chars[length] = '\0';
        *(uint*)((byte*)str + StringLengthOffset) = length;
        return str;
    }

    internal static unsafe void AssignString(std.wstring* str, std.wstring* _Right)
    {
        AssignSubstring(str, _Right, 0u, uint.MaxValue);
    }

    internal static unsafe void UninitializedFillN(FileName* _First, uint _Count, FileName* _Pval, std.file_name_allocator* _Al, int unused, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; _Count != 0u; _Count--, _First = (FileName*)((byte*)_First + StringSize))
        {
            ConstructFileName(_Al, _First, _Pval);
        }
    }

    internal static unsafe FileName* UninitializedCopy(FileName* _First, FileName* _Last, FileName* _Dest, std.file_name_allocator* _Al, int unused, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; _First != _Last; _First = (FileName*)((byte*)_First + StringSize), _Dest = (FileName*)((byte*)_Dest + StringSize))
        {
            ConstructFileName(_Al, _Dest, _First);
        }
        return _Dest;
    }

    internal static unsafe std.wstring* UninitializedCopy(std.wstring* _First, std.wstring* _Last, std.wstring* _Dest, std.wstring_allocator* _Al, int unused, std._Nonscalar_ptr_iterator_tag tag)
    {
        for (; _First != _Last; _First = (std.wstring*)((byte*)_First + StringSize), _Dest = (std.wstring*)((byte*)_Dest + StringSize))
        {
            ConstructElement(_Al, _Dest, _First);
        }
        return _Dest;
    }

    /// <summary>
    /// Destroys the elements, frees the block and nulls the three pointers, which is why Reserve
    /// can then store new ones.
    /// </summary>
    internal static unsafe void ReleaseVector(std.wstring_vector* vector)
    {
        std.wstring** fields = (std.wstring**)vector;
        DestroyRange(fields[VectorFirst], fields[VectorLast], (std.wstring_allocator*)((byte*)vector + VectorAllocatorOffset));
        delete(fields[VectorFirst]);
        fields[VectorFirst] = null;
        fields[VectorLast] = null;
        fields[VectorEnd] = null;
    }

    internal static unsafe void Reserve(std.wstring_vector* vector, uint _Count)
    {
        // The request is relative: it asks for room for _Count more beyond the size read here,
        // before ReleaseVector nulls the pointers that size comes from.
        uint size = Size(vector);
        if (Capacity(vector) < size + _Count)
        {
            std.wstring** fields = (std.wstring**)vector;
            // GrowTo picks the capacity; the tests show 9 for a request of 6 at capacity 6, and 20
            // for 20.
            uint capacity = GrowTo(vector, size + _Count);
            std.wstring* storage = Allocate((std.wstring_allocator*)((byte*)vector + VectorAllocatorOffset), capacity);
            // Moving comes first, because ReleaseVector then destroys the moved-from originals and
            // frees the old block.
            UninitializedMove(vector, fields[VectorFirst], fields[VectorLast], storage);
            ReleaseVector(vector);
            fields[VectorFirst] = storage;
            fields[VectorLast] = (std.wstring*)((byte*)storage + size * StringSize);
            fields[VectorEnd] = (std.wstring*)((byte*)storage + capacity * StringSize);
        }
    }

    internal static unsafe void SwapContainerBases(std._Container_base0* left, std._Container_base0* right)
    {
    }

    internal static unsafe ReadOnlySpan<char> StringSpan(FileName* name)
    {
        return new ReadOnlySpan<char>(StringChars((std.wstring*)name), *(int*)((byte*)name + StringLengthOffset));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FileNamesEqual(FileName* _Left, FileName* _Right)
    {
        return StringSpan(_Left).SequenceEqual(StringSpan(_Right));
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool FileNameLess(FileName* _Left, FileName* _Right)
    {
        // Ordinal order by code unit, where a proper prefix sorts first: "beta" is less than
        // "beta-is-long-name".
        return StringSpan(_Left).SequenceCompareTo(StringSpan(_Right)) < 0;
    }

    internal static unsafe void SwapFileNames(FileName* _Left, FileName* _Right)
    {
        // Swaps the raw 28 bytes with no allocation; inline chars stay readable because
        // StringChars derives their address from the struct it is given.
        FileName temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }

    /// <summary>
    /// Partitions while more than 32 chars remain and the budget is positive. It recurses into the
    /// smaller part and loops on the larger, which bounds recursion depth. Chars between the two
    /// returned bounds go into neither part.
    /// </summary>
    internal static unsafe void IntroSort(char* _First, char* _Last, int _Ideal)
    {
        std.char_pointer_pair bounds;
        char** mid = (char**)&bounds;
        while (32 < _Last - _First && 0 < _Ideal)
        {
            PartitionByPivot(&bounds, _First, _Last);
            // The budget falls to about three quarters: 600 gives 300 then 450. A budget of 1
            // gives 0, which ends partitioning and sends a remainder over 32 chars to the heap
            // sort.
            _Ideal /= 2;
            _Ideal += _Ideal / 2;
            if (mid[0] - _First < _Last - mid[1])
            {
                IntroSort(_First, mid[0], _Ideal);
                _First = mid[1];
            }
            else
            {
                IntroSort(mid[1], _Last, _Ideal);
                _Last = mid[0];
            }
        }
        if (32 < _Last - _First)
        {
            MakeHeap(_First, _Last);
            SortHeap(_First, _Last);
        }
        else if (1 < _Last - _First)
        {
            InsertionSort(_First, _Last);
        }
    }

    /// <summary>
    /// Needs a max-heap. Each round swaps the root to the end, shrinks the heap by one and sifts
    /// the old last value down through the larger child: [5, 3, 4] becomes [4, 3, 5], then [3, 4,
    /// 5].
    /// </summary>
    internal static unsafe void PopHeapToEnd(char* _First, char* _Last)
    {
        while (1 < _Last - _First)
        {
            _Last--;
            char value = *_Last;
            *_Last = *_First;
            int bottom = (int)(_Last - _First);
            int hole = 0;
            int child = 1;
            while (child < bottom)
            {
                if (child + 1 < bottom && _First[child] < _First[child + 1])
                {
                    child++;
                }
                if (_First[child] <= value)
                {
                    break;
                }
                _First[hole] = _First[child];
                hole = child;
                child = 2 * hole + 1;
            }
            _First[hole] = value;
        }
    }

    internal static unsafe void InsertionSort(char* _First, char* _Last, int unused)
    {
        for (char* next = _First + 1; next < _Last; next++)
        {
            char value = *next;
            char* hole = next;
            for (; _First < hole && value < hole[-1]; hole--)
            {
                *hole = hole[-1];
            }
            *hole = value;
        }
    }

    /// <summary>
    /// All three are read before any write; for 3, 1, 2 the median is max(1, min(3, 2)) = 2.
    /// </summary>
    internal static unsafe void SortThree(char* _First, char* _Mid, char* _Last)
    {
        char first = *_First;
        char mid = *_Mid;
        char last = *_Last;
        *_First = (char)Math.Min(first, Math.Min(mid, last));
        *_Last = (char)Math.Max(first, Math.Max(mid, last));
        *_Mid = (char)Math.Max(Math.Min(first, mid), Math.Min(Math.Max(first, mid), last));
    }

    /// <summary>
    /// Returns the first char not less than *_Val, or _Last. For '/' in '.', '/', '\\': index 1 is
    /// not less (count becomes 1), index 0 is less, so index 1 is returned.
    /// </summary>
    internal static unsafe char* LowerBound(char* _First, char* _Last, char* _Val, int unused)
    {
        long count = _Last - _First;
        while (0 < count)
        {
            long half = count / 2;
            if (_First[half] < *_Val)
            {
                _First += half + 1;
                count -= half + 1;
            }
            else
            {
                count = half;
            }
        }
        return _First;
    }

    /// <summary>
    /// An empty f returns early and leaves function unchanged, so CopyIterator clears it first. A
    /// vtable word with its low bit set marks a buffer that is copied as 24 raw bytes. Otherwise
    /// the manager, the first entry of the untagged vtable, clones the buffer with operation 0. The
    /// vtable word, tag included, is written last.
    /// </summary>
    internal static unsafe void AssignFunction(boost.finder_function* function, boost.finder_function* f)
    {
        void* vtable = *(void**)f;
        if (vtable == null)
        {
            return;
        }
        if (((nint)vtable & 1) != 0)
        {
            memmove((byte*)function + 8, (byte*)f + 8, 24u);
        }
        else
        {
            (*(delegate*<void*, void*, int, void>*)GetVtable(f))((byte*)f + 8, (byte*)function + 8, 0);
        }
        *(void**)function = vtable;
    }

    /// <summary>
    /// Only an untagged function has its manager called with operation 2. The word is then nulled,
    /// so a second clear does nothing.
    /// </summary>
    internal static unsafe void ClearFinder(boost.algorithm.split_iterator* iterator)
    {
        boost.finder_function* finder = (boost.finder_function*)iterator;
        void* vtable = *(void**)finder;
        if (vtable != null && ((nint)vtable & 1) == 0)
        {
            (*(delegate*<void*, void*, int, void>*)GetVtable(finder))((byte*)finder + 8, (byte*)finder + 8, 2);
        }
        *(void**)finder = null;
    }

    internal static unsafe void CopyIterator(boost.algorithm.split_iterator* iterator, boost.algorithm.split_iterator* other)
    {
        // Without this check, a self-copy would destroy the function before copying it.
        if (iterator != other)
        {
            ClearFinder(iterator);
            AssignFunction((boost.finder_function*)iterator, (boost.finder_function*)other);
        }
    }
}
