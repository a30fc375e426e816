/*
 * Provides raw-memory helpers for vectors of wide strings and for FileName ranges, which this code
 * treats as the same 28-byte string object: 16 bytes at offset 0 holding either inline characters
 * or a heap pointer, a length at offset 16 and a capacity at offset 20. Construction resets a slot
 * to the empty inline form (capacity 7, length 0, leading '\0') before copying into it.
 * Destruction frees the heap buffer only when capacity is 8 or more, then applies the same reset.
 * A vector is three element pointers (first, last, end) with an allocator at byte offset 12, and
 * moving, swapping, measuring and appending all work by editing those pointers. Alongside this are
 * char-range sorting, partitioning, heap and search helpers, FileName rotation and comparison, and
 * thin wrappers over split iterators and finder functions.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Byte size of one string object; every element step and every pointer-difference-to-count
    /// conversion in this file uses it.
    /// </summary>
    private const int StringSize = 28;
    private const int StringLengthOffset = 16;
    private const int StringCapacityOffset = 20;
    /// <summary>
    /// A capacity at or above this value means the first word of the object is a heap pointer that
    /// must be freed before reset.
    /// </summary>
    private const uint SmallBufferSize = 8u;
    /// <summary>
    /// Capacity written on reset, marking the object as using its inline buffer.
    /// </summary>
    private const uint SmallCapacity = 7u;
    /// <summary>
    /// Element limit returned by both MaxSize overloads and used by GrowTo to stop 1.5x growth from
    /// passing it.
    /// </summary>
    private const uint MaxElementCount = 153391689u;
    /// <summary>
    /// Indices of the vector's pointer-sized slots: first element, one past the last element, one
    /// past the allocated storage.
    /// </summary>
    private const int VectorFirst = 0;
    private const int VectorLast = 1;
    private const int VectorEnd = 2;
    /// <summary>
    /// Byte offset of the vector's allocator; UninitializedMove passes the address at this offset
    /// to UninitializedCopy.
    /// </summary>
    private const int VectorAllocatorOffset = 12;

    internal static unsafe void UninitializedFillN(FileName* _First, uint _Count, FileName* _Pval, std.file_name_allocator* _Al)
    {
        UninitializedFillN(_First, _Count, _Pval, _Al, 0, default);
    }

    /// <summary>
    /// Destroys each string in [_First, _Last) in place, freeing any heap buffer and leaving the
    /// object in the empty inline form; an empty range does nothing and the storage itself is not
    /// released.
    /// </summary>
    internal static unsafe void DestroyRange(std.wstring* _First, std.wstring* _Last, std.wstring_allocator* _Al)
    {
        std.wstring* next = _First;
        if (_First != _Last)
        {
            do
            {
                // A heap buffer exists only from capacity 8 upward; smaller capacities mean the
                // characters are inline and there is nothing to free.
                if (SmallBufferSize <= *(uint*)((byte*)next + StringCapacityOffset))
                {
                    delete(*(void**)next);
                }
                *(uint*)((byte*)next + StringCapacityOffset) = SmallCapacity;
                *(uint*)((byte*)next + StringLengthOffset) = 0u;
                *(char*)next = '\0';
                // Step one 28-byte object; _Last must be reachable by whole steps or the loop
                // never ends.
                next = (std.wstring*)((byte*)next + StringSize);
            } while (next != _Last);
        }
    }

    /// <summary>
    /// Frees the storage at offset 0 only when the 32-bit word at offset 16 is greater than 8 and
    /// the pointer is not null; the fields themselves are left unchanged.
    /// </summary>
    internal static unsafe void ReleaseCharacterSet(boost.algorithm.detail.character_set* characterSet)
    {
        if (*(uint*)((byte*)characterSet + 16) > 8u)
        {
            void* storage = *(void**)characterSet;
            if (storage != null)
            {
                FreeStorage(storage);
            }
        }
    }

    /// <summary>
    /// Copy-constructs a FileName in raw storage by treating both sides as strings: the slot is
    /// first reset to an empty inline string so that AssignSubstring sees a valid target.
    /// </summary>
    internal static unsafe void ConstructFileName(std.file_name_allocator* allocator, FileName* _Ptr, FileName* _Val)
    {
        if (_Ptr == null)
        {
            // A null slot is skipped silently, so nothing is built and nothing is freed.
            return;
        }
        bool constructed = false;
        try
        {
            *(uint*)((byte*)_Ptr + StringCapacityOffset) = SmallCapacity;
            *(uint*)((byte*)_Ptr + StringLengthOffset) = 0u;
            *(char*)_Ptr = '\0';
            // Start 0 and count uint.MaxValue copy the whole source string, whatever its length.
            AssignSubstring((std.wstring*)_Ptr, (std.wstring*)_Val, 0u, uint.MaxValue);
            constructed = true;
        }
        finally
        {
            // Reached only when AssignSubstring threw; the slot is passed to the two-argument
            // delete and the exception keeps propagating, because finally does not catch it.
            if (!constructed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static unsafe std.random_access_iterator_tag* IteratorCategory(std.random_access_iterator_tag* tag, std.file_name_iterator* iterator)
    {
        return tag;
    }

    internal static unsafe FileName* UninitializedCopy(FileName* _First, FileName* _Last, FileName* _Dest, std.file_name_allocator* _Al)
    {
        return UninitializedCopy(_First, _Last, _Dest, _Al, 0, default);
    }

    /// <summary>
    /// Always returns null and never reads its argument.
    /// </summary>
    internal static unsafe FileName* FileNameValueType(FileName* value)
    {
        return null;
    }

    internal static unsafe std._Nonscalar_ptr_iterator_tag PointerCategory(std.wstring* source, std.wstring* destination)
    {
        return default(std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same loop as the three-argument DestroyRange, stepping _First itself instead of a copy.
    /// </summary>
    internal static unsafe void DestroyRange(std.wstring* _First, std.wstring* _Last, std.wstring_allocator* _Al, std._Nonscalar_ptr_iterator_tag tag)
    {
        if (_First != _Last)
        {
            do
            {
                if (SmallBufferSize <= *(uint*)((byte*)_First + StringCapacityOffset))
                {
                    delete(*(void**)_First);
                }
                *(uint*)((byte*)_First + StringCapacityOffset) = SmallCapacity;
                *(uint*)((byte*)_First + StringLengthOffset) = 0u;
                *(char*)_First = '\0';
                _First = (std.wstring*)((byte*)_First + StringSize);
            } while (_First != _Last);
        }
    }

    /// <summary>
    /// Treats the transform iterator as a split iterator and clears its finder through ClearFinder.
    /// </summary>
    internal static unsafe void DestroyIterator(boost.transform_iterator* iterator)
    {
        ClearFinder((boost.algorithm.split_iterator*)iterator);
    }

    [SpecialName]
    internal static unsafe boost.transform_iterator* AssignIterator(boost.transform_iterator* iterator, boost.transform_iterator* other)
    {
        // Copies through the split-iterator view and returns the target so assignments can be
        // chained.
        CopyIterator((boost.algorithm.split_iterator*)iterator, (boost.algorithm.split_iterator*)other);
        return iterator;
    }

    internal static unsafe void DestroyIterator(boost.split_iterator_adaptor* iterator)
    {
        ClearFinder((boost.algorithm.split_iterator*)iterator);
    }

    [SpecialName]
    internal static unsafe boost.split_iterator_adaptor* AssignIterator(boost.split_iterator_adaptor* iterator, boost.split_iterator_adaptor* other)
    {
        CopyIterator((boost.algorithm.split_iterator*)iterator, (boost.algorithm.split_iterator*)other);
        return iterator;
    }

    /// <summary>
    /// Exchanges the contents of two vectors by swapping their container bases and all three
    /// pointers; no elements are copied or reallocated, and swapping a vector with itself does
    /// nothing.
    /// </summary>
    internal static unsafe void SwapVectors(std.wstring_vector* vector, std.wstring_vector* _Right)
    {
        if (vector != _Right)
        {
            SwapContainerBases((std._Container_base0*)vector, (std._Container_base0*)_Right);
            std.wstring** left = (std.wstring**)vector;
            std.wstring** right = (std.wstring**)_Right;
            std.wstring* first = left[VectorFirst];
            left[VectorFirst] = right[VectorFirst];
            right[VectorFirst] = first;
            std.wstring* last = left[VectorLast];
            left[VectorLast] = right[VectorLast];
            right[VectorLast] = last;
            std.wstring* end = left[VectorEnd];
            left[VectorEnd] = right[VectorEnd];
            right[VectorEnd] = end;
        }
    }

    /// <summary>
    /// Move-constructs into vector: the three pointers are nulled first so that ReleaseVector runs
    /// on an empty vector, then _Right's storage is taken and _Right is left empty.
    /// </summary>
    internal static unsafe std.wstring_vector* MoveConstructVector(std.wstring_vector* vector, std.wstring_vector* _Right)
    {
        std.wstring** left = (std.wstring**)vector;
        left[VectorFirst] = null;
        left[VectorLast] = null;
        left[VectorEnd] = null;
        if (vector != _Right)
        {
            ReleaseVector(vector);
            SwapContainerBases((std._Container_base0*)vector, (std._Container_base0*)_Right);
            std.wstring** right = (std.wstring**)_Right;
            left[VectorFirst] = right[VectorFirst];
            left[VectorLast] = right[VectorLast];
            left[VectorEnd] = right[VectorEnd];
            // Nulling the source stops two vectors from owning, and later releasing, the same
            // buffer.
            right[VectorFirst] = null;
            right[VectorLast] = null;
            right[VectorEnd] = null;
        }
        return vector;
    }

    /// <summary>
    /// Move-assigns: vector's current elements and storage are released before _Right's pointers
    /// are taken, and _Right is left empty; self-assignment changes nothing.
    /// </summary>
    internal static unsafe std.wstring_vector* MoveAssignVector(std.wstring_vector* vector, std.wstring_vector* _Right)
    {
        if (vector != _Right)
        {
            ReleaseVector(vector);
            SwapContainerBases((std._Container_base0*)vector, (std._Container_base0*)_Right);
            std.wstring** left = (std.wstring**)vector;
            std.wstring** right = (std.wstring**)_Right;
            left[VectorFirst] = right[VectorFirst];
            left[VectorLast] = right[VectorLast];
            left[VectorEnd] = right[VectorEnd];
            right[VectorFirst] = null;
            right[VectorLast] = null;
            right[VectorEnd] = null;
        }
        return vector;
    }

    /// <summary>
    /// Zeroes the range's first two 32-bit words, producing an empty range.
    /// </summary>
    internal static unsafe boost.iterator_range* InitializeIteratorRange(boost.iterator_range* range)
    {
        int* words = (int*)range;
        words[0] = 0;
        words[1] = 0;
        return range;
    }

    internal static unsafe boost.algorithm.detail.finder_function* InitializeFunction(boost.algorithm.detail.finder_function* function)
    {
        *(void**)function = null;
        return function;
    }

    /// <summary>
    /// The target's stored pointer is cleared before AssignFunction so the assignment starts from
    /// an empty function.
    /// </summary>
    [SpecialName]
    internal static unsafe boost.algorithm.detail.finder_function* CopyFunction(boost.algorithm.detail.finder_function* function, boost.algorithm.detail.finder_function* other)
    {
        *(void**)function = null;
        AssignFunction((boost.finder_function*)function, (boost.finder_function*)other);
        return function;
    }

    /// <summary>
    /// Same steps as MoveAssignVector without returning the target.
    /// </summary>
    internal static unsafe void AssignRvalue(std.wstring_vector* vector, std.wstring_vector* _Right)
    {
        if (vector != _Right)
        {
            ReleaseVector(vector);
            SwapContainerBases((std._Container_base0*)vector, (std._Container_base0*)_Right);
            std.wstring** left = (std.wstring**)vector;
            std.wstring** right = (std.wstring**)_Right;
            left[VectorFirst] = right[VectorFirst];
            left[VectorLast] = right[VectorLast];
            left[VectorEnd] = right[VectorEnd];
            right[VectorFirst] = null;
            right[VectorLast] = null;
            right[VectorEnd] = null;
        }
    }

    internal static unsafe boost.finder_function* InitializeFunction(boost.finder_function* function)
    {
        *(void**)function = null;
        return function;
    }

    [SpecialName]
    internal static unsafe boost.finder_function* CopyFunction(boost.finder_function* function, boost.finder_function* f)
    {
        *(void**)function = null;
        AssignFunction(function, f);
        return function;
    }

    /// <summary>
    /// Appends a copy of *_Val at last, reserving space first when the vector is full, and handles
    /// _Val pointing at one of the vector's own elements.
    /// </summary>
    internal static unsafe void PushBack(std.wstring_vector* vector, std.wstring* _Val)
    {
        std.wstring** fields = (std.wstring**)vector;
        std.wstring* last = fields[VectorLast];
        std.wstring* source = _Val;
        // An element inside [first, last) would be left dangling if Reserve moved the storage, so
        // its position is kept as an index and not as a pointer.
        if (_Val < last && fields[VectorFirst] <= _Val)
        {
            // For example, _Val at first + 56 bytes gives index 2, and the source is rebuilt from
            // the possibly new first as first + 2 * 28 bytes.
            long index = ((byte*)_Val - (byte*)fields[VectorFirst]) / StringSize;
            if (last == fields[VectorEnd])
            {
                // last equal to end means no free slot is left.
                Reserve(vector, 1u);
            }
            source = (std.wstring*)((byte*)fields[VectorFirst] + index * StringSize);
        }
        else if (last == fields[VectorEnd])
        {
            Reserve(vector, 1u);
        }
        // Read after Reserve, because fields aliases the vector and Reserve may have replaced
        // first, last and end.
        std.wstring* element = fields[VectorLast];
        bool constructed = false;
        try
        {
            // The new slot is reset to the empty inline form before AssignString copies into it.
            if (element != null)
            {
                *(uint*)((byte*)element + StringCapacityOffset) = SmallCapacity;
                *(uint*)((byte*)element + StringLengthOffset) = 0u;
                *(char*)element = '\0';
                AssignString(element, source);
            }
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                // Only on an exception from AssignString; last is then not advanced, so the vector
                // size is unchanged.
                delete(element, element);
            }
        }
        // Advanced only after successful construction, so the new element counts as part of the
        // vector only once it is built.
        fields[VectorLast] = (std.wstring*)((byte*)fields[VectorLast] + StringSize);
    }

    internal static unsafe std.wstring_allocator* GetAllocator(std.wstring_vector* vector, std.wstring_allocator* allocator)
    {
        return allocator;
    }

    internal static unsafe std.wstring* IteratorTarget(std.wstring_vector_iterator* iterator)
    {
        return *(std.wstring**)iterator;
    }

    internal static unsafe std.wstring_vector_iterator* IteratorIncrement(std.wstring_vector_iterator* iterator)
    {
        *(std.wstring**)iterator = (std.wstring*)((byte*)*(std.wstring**)iterator + StringSize);
        return iterator;
    }

    /// <summary>
    /// Clears bit 0 of the stored word before using it as the vtable pointer, so a set low bit does
    /// not shift the address.
    /// </summary>
    internal static unsafe boost.detail.function.vtable* GetVtable(boost.finder_function* function)
    {
        return (boost.detail.function.vtable*)(*(nint*)function & -2);
    }

    /// <summary>
    /// True when _Ptr lies in the half-open range [first, last) of live elements; storage between
    /// last and end does not count.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsInside(std.wstring_vector* vector, std.wstring* _Ptr)
    {
        std.wstring** fields = (std.wstring**)vector;
        return _Ptr < fields[VectorLast] && fields[VectorFirst] <= _Ptr;
    }

    internal static unsafe void OrphanRange(std.wstring_vector* vector, std.wstring* first, std.wstring* last)
    {
    }

    /// <summary>
    /// Allocated slots, (end - first) / 28; Size below uses last in place of end.
    /// </summary>
    internal static unsafe uint Capacity(std.wstring_vector* vector)
    {
        std.wstring** fields = (std.wstring**)vector;
        return (uint)(((byte*)fields[VectorEnd] - (byte*)fields[VectorFirst]) / StringSize);
    }

    internal static unsafe uint Size(std.wstring_vector* vector)
    {
        std.wstring** fields = (std.wstring**)vector;
        return (uint)(((byte*)fields[VectorLast] - (byte*)fields[VectorFirst]) / StringSize);
    }

    internal static unsafe uint MaxSize(std.wstring_vector* vector)
    {
        return MaxElementCount;
    }

    /// <summary>
    /// Returns the capacity to allocate so that at least _Count elements fit, growing by half the
    /// current capacity where possible.
    /// </summary>
    internal static unsafe uint GrowTo(std.wstring_vector* vector, uint _Count)
    {
        std.wstring** fields = (std.wstring**)vector;
        uint capacity = (uint)(((byte*)fields[VectorEnd] - (byte*)fields[VectorFirst]) / StringSize);
        uint half = capacity >> 1;
        uint newCapacity;
        // Checked by subtraction so half + capacity can never pass MaxElementCount; when it would,
        // newCapacity falls to 0 and the next test replaces it with _Count.
        if (MaxElementCount - half < capacity)
        {
            newCapacity = 0u;
        }
        else
        {
            newCapacity = half + capacity;
        }
        // For example, capacity 10 gives 15; a request for 12 keeps 15, while a request for 20
        // returns 20.
        if (newCapacity < _Count)
        {
            newCapacity = _Count;
        }
        return newCapacity;
    }

    internal static unsafe std.wstring* Allocate(std.wstring_allocator* allocator, uint _Count)
    {
        return AllocateStrings(_Count, 0);
    }

    internal static unsafe uint MaxSize(std.wstring_allocator* allocator)
    {
        return MaxElementCount;
    }

    /// <summary>
    /// Destroys the string in place exactly as DestroyElement does and always returns 0.
    /// </summary>
    internal static unsafe int ReleaseString(std.wstring* str)
    {
        uint* capacity = (uint*)((byte*)str + StringCapacityOffset);
        if (SmallBufferSize <= *capacity)
        {
            delete(*(void**)str);
        }
        *capacity = SmallCapacity;
        *(uint*)((byte*)str + StringLengthOffset) = 0u;
        *(char*)str = '\0';
        return 0;
    }

    /// <summary>
    /// Passes the element count as the third argument to IntroSort.
    /// </summary>
    internal static unsafe void Sort(char* _First, char* _Last)
    {
        IntroSort(_First, _Last, (int)(_Last - _First));
    }

    /// <summary>
    /// Rotates [_First, _Last) so that _Mid becomes the first element, and returns where the old
    /// first element ends up; when either part is empty, nothing moves and _First comes back
    /// unchanged.
    /// </summary>
    internal static unsafe FileName* Rotate(FileName* _First, FileName* _Mid, FileName* _Last)
    {
        if (_First != _Mid && _Mid != _Last)
        {
            RotateCycles(_First, _Mid, _Last, null, null);
            // The old first moves forward by the length of [_Mid, _Last): five elements with _Mid
            // at index 2 give a result at index 3.
            _First = (FileName*)((byte*)_First + ((byte*)_Last - (byte*)_Mid) / StringSize * StringSize);
        }
        return _First;
    }

    /// <summary>
    /// Compares each FileName in [_First1, _Last1) with the element at the same position after
    /// _First2; the second range must hold at least as many elements, and an empty first range
    /// gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Equal(FileName* _First1, FileName* _Last1, FileName* _First2)
    {
        if (_First1 != _Last1)
        {
            // The byte gap between the two ranges stays fixed, so one offset locates every partner
            // element.
            long offset = (byte*)_First2 - (byte*)_First1;
            do
            {
                if (!FileNamesEqual(_First1, (FileName*)((byte*)_First1 + offset)))
                {
                    return false;
                }
                _First1 = (FileName*)((byte*)_First1 + StringSize);
            } while (_First1 != _Last1);
        }
        return true;
    }

    /// <summary>
    /// Orders two FileName ranges by their first unequal pair, with FileNameLess as the only
    /// comparison.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool LexicographicalCompare(FileName* _First1, FileName* _Last1, FileName* _First2, FileName* _Last2)
    {
        for (; _First1 != _Last1; _First1 = (FileName*)((byte*)_First1 + StringSize), _First2 = (FileName*)((byte*)_First2 + StringSize))
        {
            // The second range ran out while the first still has elements, so the first is not
            // less.
            if (_First2 == _Last2)
            {
                return false;
            }
            if (FileNameLess(_First1, _First2))
            {
                return true;
            }
            if (FileNameLess(_First2, _First1))
            {
                return false;
            }
        }
        // The first range is a proper prefix of the second, and so less, only if the second still
        // has elements; equal ranges give false.
        return _First2 != _Last2;
    }

    /// <summary>
    /// Destroys one string in place; the allocator argument is not used.
    /// </summary>
    internal static unsafe void Destroy(std.wstring_allocator* _Alval, std.wstring* _Pdest)
    {
        if (SmallBufferSize <= *(uint*)((byte*)_Pdest + StringCapacityOffset))
        {
            delete(*(void**)_Pdest);
        }
        *(uint*)((byte*)_Pdest + StringCapacityOffset) = SmallCapacity;
        *(uint*)((byte*)_Pdest + StringLengthOffset) = 0u;
        *(char*)_Pdest = '\0';
    }

    /// <summary>
    /// Reports any two allocators as equal, and AllocatorsDiffer below as never different.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsEqual(std.wstring_allocator* left, std.wstring_allocator* right)
    {
        return true;
    }

    internal static unsafe void SwapPointers(std.wstring** _Left, std.wstring** _Right)
    {
        std.wstring* temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }

    internal static unsafe std.wstring_vector* MoveVector(std.wstring_vector* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.wstring_vector* ForwardVector(std.wstring_vector* _Arg)
    {
        return _Arg;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AllocatorsDiffer(std.wstring_allocator* _Left, std.wstring_allocator* _Right)
    {
        return false;
    }

    internal static unsafe std.wstring* ForwardString(std.wstring* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Copy-constructs a string in raw storage by the same reset, copy and clean-up-on-throw steps
    /// as ConstructFileName, but copies with AssignString.
    /// </summary>
    internal static unsafe void ConstructString(std.wstring_allocator* _Alval, std.wstring* _Pdest, std.wstring* _Src)
    {
        if (_Pdest == null)
        {
            return;
        }
        bool constructed = false;
        try
        {
            *(uint*)((byte*)_Pdest + StringCapacityOffset) = SmallCapacity;
            *(uint*)((byte*)_Pdest + StringLengthOffset) = 0u;
            *(char*)_Pdest = '\0';
            AssignString(_Pdest, _Src);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Pdest, _Pdest);
            }
        }
    }

    /// <summary>
    /// Applies AssignString from each source string to the matching destination slot, and returns
    /// one past the last slot written (or _Dest when the range is empty).
    /// </summary>
    internal static unsafe std.wstring* CopyConstructRange(std.wstring* _First, std.wstring* _Last, std.wstring* _Dest)
    {
        std.wstring* next = _First;
        std.wstring* destNext = _Dest;
        if (_First != _Last)
        {
            do
            {
                AssignString(destNext, next);
                destNext = (std.wstring*)((byte*)destNext + StringSize);
                next = (std.wstring*)((byte*)next + StringSize);
            } while (next != _Last);
        }
        return destNext;
    }

    /// <summary>
    /// Copies [_First, _Last) into raw storage at _Ptr, using the allocator stored inside vector.
    /// </summary>
    internal static unsafe std.wstring* UninitializedMove(std.wstring_vector* vector, std.wstring* _First, std.wstring* _Last, std.wstring* _Ptr)
    {
        return UninitializedCopy(_First, _Last, _Ptr, (std.wstring_allocator*)((byte*)vector + VectorAllocatorOffset), 0, default);
    }

    internal static unsafe void ConstructElement(std.wstring_allocator* allocator, std.wstring* _Ptr, std.wstring* _Val)
    {
        if (_Ptr == null)
        {
            return;
        }
        bool constructed = false;
        try
        {
            *(uint*)((byte*)_Ptr + StringCapacityOffset) = SmallCapacity;
            *(uint*)((byte*)_Ptr + StringLengthOffset) = 0u;
            *(char*)_Ptr = '\0';
            AssignString(_Ptr, _Val);
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(_Ptr, _Ptr);
            }
        }
    }

    internal static unsafe void DestroyElement(std.wstring_allocator* allocator, std.wstring* _Ptr)
    {
        if (SmallBufferSize <= *(uint*)((byte*)_Ptr + StringCapacityOffset))
        {
            delete(*(void**)_Ptr);
        }
        *(uint*)((byte*)_Ptr + StringCapacityOffset) = SmallCapacity;
        *(uint*)((byte*)_Ptr + StringLengthOffset) = 0u;
        *(char*)_Ptr = '\0';
    }

    internal static unsafe FileName* IteratorBase(std.file_name_iterator* iterator)
    {
        return *(FileName**)iterator;
    }

    internal static unsafe boost.transform_iterator* ConstructIterator(boost.transform_iterator* iterator, boost.algorithm.split_iterator* x, boost.algorithm.detail.transform_functor f)
    {
        CopyIterator((boost.algorithm.split_iterator*)iterator, x);
        return iterator;
    }

    internal static unsafe boost.split_iterator_adaptor* ConstructIterator(boost.split_iterator_adaptor* iterator, boost.algorithm.split_iterator* iter)
    {
        CopyIterator((boost.algorithm.split_iterator*)iterator, iter);
        return iterator;
    }

    /// <summary>
    /// Copies [_First, _Last) to _Dest with memmove, so overlapping ranges are allowed, and returns
    /// the end of the written area.
    /// </summary>
    internal static unsafe char* CopyChars(char* _First, char* _Last, char* _Dest)
    {
        // Each char is two bytes: five chars give 10 bytes and a result of _Dest + 5.
        uint byteCount = (uint)((_Last - _First) * 2);
        memmove(_Dest, _First, byteCount);
        return (char*)((byte*)_Dest + byteCount);
    }

    internal static unsafe char** AssignPointer(char** _Dest, char* _Src)
    {
        *_Dest = _Src;
        return _Dest;
    }

    internal static unsafe boost.detail.traversal_category* TraversalCategory(boost.detail.traversal_category* category, boost.transform_iterator* iterator)
    {
        return category;
    }

    internal static unsafe FileName* UncheckedFileName(FileName* _Src)
    {
        return _Src;
    }

    internal static unsafe std.random_access_iterator_tag* IteratorCategory(std.random_access_iterator_tag* tag, FileName** iterator)
    {
        return tag;
    }

    internal static unsafe void Rotate(FileName* _First, FileName* _Mid, FileName* _Last, std.random_access_iterator_tag tag)
    {
        RotateCycles(_First, _Mid, _Last, null, null);
    }

    /// <summary>
    /// Number of FileName elements between the two pointers; negative when _Last precedes _First.
    /// </summary>
    internal static unsafe int Distance(FileName* _First, FileName* _Last)
    {
        return (int)(((byte*)_Last - (byte*)_First) / StringSize);
    }

    /// <summary>
    /// Moves the pointer by _Off whole elements; a negative _Off moves it backwards.
    /// </summary>
    internal static unsafe void Advance(FileName** _Where, int _Off)
    {
        *_Where = (FileName*)((byte*)*_Where + _Off * StringSize);
    }

    internal static unsafe std.wstring** ForwardPointer(std.wstring** _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.wstring* CopyConstructRange(std.wstring* _First, std.wstring* _Last, std.wstring* _Dest, std._Nonscalar_ptr_iterator_tag tag)
    {
        if (_First != _Last)
        {
            do
            {
                AssignString(_Dest, _First);
                _Dest = (std.wstring*)((byte*)_Dest + StringSize);
                _First = (std.wstring*)((byte*)_First + StringSize);
            } while (_First != _Last);
        }
        return _Dest;
    }

    internal static unsafe std.wstring* UninitializedCopy(std.wstring* _First, std.wstring* _Last, std.wstring* _Dest, std.wstring_allocator* _Al)
    {
        return UninitializedCopy(_First, _Last, _Dest, _Al, 0, default);
    }

    internal static unsafe void DestroyString(std.wstring* _Ptr)
    {
        if (SmallBufferSize <= *(uint*)((byte*)_Ptr + StringCapacityOffset))
        {
            delete(*(void**)_Ptr);
        }
        *(uint*)((byte*)_Ptr + StringCapacityOffset) = SmallCapacity;
        *(uint*)((byte*)_Ptr + StringLengthOffset) = 0u;
        *(char*)_Ptr = '\0';
    }

    /// <summary>
    /// Destroys the string in place and, when bit 0 of flags is set, also frees the object's own
    /// storage; the returned pointer is then no longer usable.
    /// </summary>
    internal static unsafe void* DestroyAndFree(std.wstring* str, uint flags)
    {
        if (SmallBufferSize <= *(uint*)((byte*)str + StringCapacityOffset))
        {
            delete(*(void**)str);
        }
        *(uint*)((byte*)str + StringCapacityOffset) = SmallCapacity;
        *(uint*)((byte*)str + StringLengthOffset) = 0u;
        *(char*)str = '\0';
        if ((flags & 1u) != 0u)
        {
            delete(str);
        }
        return str;
    }

    internal static unsafe char* CharIteratorPointer(std.char_iterator* iterator)
    {
        return *(char**)iterator;
    }

    /// <summary>
    /// Element distance iterator minus _Right, so a _Right that lies further along gives a negative
    /// result.
    /// </summary>
    internal static unsafe int IteratorDistance(std.file_name_iterator* iterator, std.file_name_iterator* _Right)
    {
        return (int)((*(byte**)iterator - *(byte**)_Right) / StringSize);
    }

    internal static unsafe char* CopyChars(char* _First, char* _Last, char* _Dest, std._Scalar_ptr_iterator_tag tag)
    {
        uint byteCount = (uint)((_Last - _First) * 2);
        memmove(_Dest, _First, byteCount);
        return (char*)((byte*)_Dest + byteCount);
    }

    /// <summary>
    /// Three-way partition of [_First, _Last): elements less than the pivot end up before the
    /// returned pair, elements equal to it inside [pair[0], pair[1]), and greater ones after it,
    /// using only the &lt; operator.
    /// </summary>
    internal static unsafe std.char_pointer_pair* PartitionByPivot(std.char_pointer_pair* result, char* _First, char* _Last)
    {
        char temp;
        // The pivot is the median that MedianOfThree leaves in the middle slot; its _Last argument
        // is inclusive, hence _Last - 1.
        char* mid = _First + (_Last - _First) / 2;
        MedianOfThree(_First, mid, _Last - 1);
        char* pivotFirst = mid;
        char* pivotLast = mid + 1;

        // Widen the equal block to cover neighbours that equal the pivot, first to the left and
        // then to the right; equality is tested as neither value less than the other.
        while (_First < pivotFirst)
        {
            if (pivotFirst[-1] < *pivotFirst || *pivotFirst < pivotFirst[-1])
            {
                break;
            }
            pivotFirst--;
        }
        while (pivotLast < _Last)
        {
            if (*pivotLast < *pivotFirst || *pivotFirst < *pivotLast)
            {
                break;
            }
            pivotLast++;
        }

        // greaterFirst scans rightward from the block and greaterLast scans leftward from it.
        char* greaterFirst = pivotLast;
        char* greaterLast = pivotFirst;
        while (true)
        {
            // Greater elements already sit on the correct side and are skipped, equal ones are
            // swapped onto the block's right edge, and the scan stops at the first element less
            // than the pivot.
            for (; greaterFirst < _Last; greaterFirst++)
            {
                if (*pivotFirst < *greaterFirst)
                {
                    continue;
                }
                if (*greaterFirst < *pivotFirst)
                {
                    break;
                }
                temp = *pivotLast;
                *pivotLast = *greaterFirst;
                *greaterFirst = temp;
                pivotLast++;
            }
            // Mirror of the right scan: less elements are skipped, equal ones join the block on
            // its left, and the scan stops at the first greater element.
            for (; _First < greaterLast; greaterLast--)
            {
                if (greaterLast[-1] < *pivotFirst)
                {
                    continue;
                }
                if (*pivotFirst < greaterLast[-1])
                {
                    break;
                }
                pivotFirst--;
                temp = *pivotFirst;
                *pivotFirst = greaterLast[-1];
                greaterLast[-1] = temp;
            }

            // Left side finished; if the right side is finished too, partitioning is complete.
            if (greaterLast == _First)
            {
                if (greaterFirst == _Last)
                {
                    break;
                }
                // Only a lesser element is misplaced, on the right, so the block shifts one slot
                // right and that element lands just before it.
                if (pivotLast != greaterFirst)
                {
                    temp = *pivotFirst;
                    *pivotFirst = *pivotLast;
                    *pivotLast = temp;
                }
                pivotLast++;
                temp = *pivotFirst;
                *pivotFirst = *greaterFirst;
                *greaterFirst = temp;
                pivotFirst++;
                greaterFirst++;
            }
            else if (greaterFirst == _Last)
            {
                // Only a greater element is misplaced, on the left, so the block shifts one slot
                // left and that element lands just after it.
                greaterLast--;
                pivotFirst--;
                if (greaterLast != pivotFirst)
                {
                    temp = *greaterLast;
                    *greaterLast = *pivotFirst;
                    *pivotFirst = temp;
                }
                pivotLast--;
                temp = *pivotFirst;
                *pivotFirst = *pivotLast;
                *pivotLast = temp;
            }
            else
            {
                // One misplaced element on each side: swap them and let both scans continue.
                greaterLast--;
                temp = *greaterFirst;
                *greaterFirst = *greaterLast;
                *greaterLast = temp;
                greaterFirst++;
            }
        }

        // Writes the bounds of the equal block into result's two pointer slots.
        char** bounds = (char**)result;
        bounds[0] = pivotFirst;
        bounds[1] = pivotLast;
        return result;
    }

    /// <summary>
    /// Ranges of fewer than two elements are already heaps, so BuildHeap is skipped.
    /// </summary>
    internal static unsafe void MakeHeap(char* _First, char* _Last)
    {
        if (1 < _Last - _First)
        {
            BuildHeap(_First, _Last, null, null);
        }
    }

    internal static unsafe void SortHeap(char* _First, char* _Last)
    {
        PopHeapToEnd(_First, _Last);
    }

    internal static unsafe void InsertionSort(char* _First, char* _Last)
    {
        InsertionSort(_First, _Last, 0);
    }

    internal static unsafe int* DistanceType(FileName* iterator)
    {
        return null;
    }

    /// <summary>
    /// Rotates [_First, _Last) left by the length of [_First, _Mid) with element swaps along
    /// cycles; the last two parameters are not read.
    /// </summary>
    internal static unsafe void RotateCycles(FileName* _First, FileName* _Mid, FileName* _Last, int* distanceType, FileName* valueType)
    {
        int shift = (int)(((byte*)_Mid - (byte*)_First) / StringSize);
        int count = (int)(((byte*)_Last - (byte*)_First) / StringSize);
        int factor = count;
        int divisor = shift;
        // Euclid's algorithm leaves the gcd of count and shift in factor; for count 6 and shift 4
        // this gives 6 % 4 = 2 and then 4 % 2 = 0, so factor is 2.
        if (shift != 0)
        {
            int remainder;
            do
            {
                remainder = factor % divisor;
                factor = divisor;
                divisor = remainder;
            } while (remainder != 0);
        }
        // A shift of 0 leaves factor equal to count, as does a shift of the whole range, so both
        // cases skip the loop and leave the range unchanged.
        if (factor < count && 0 < factor)
        {
            int shiftBytes = shift * StringSize;
            // There are gcd independent cycles; starting at indices factor, factor - 1, down to 1
            // visits each cycle exactly once.
            FileName* start = (FileName*)((byte*)_First + factor * StringSize);
            do
            {
                FileName* hole = start;
                FileName* next;
                // Steps are taken modulo count, so reaching _Last exactly wraps to _First.
                if ((byte*)start + shiftBytes == (byte*)_Last)
                {
                    next = _First;
                }
                else
                {
                    next = (FileName*)((byte*)start + shiftBytes);
                }
                do
                {
                    SwapFileNames(hole, next);
                    hole = next;
                    // remaining is the number of elements from next to _Last; for count 6, shift 4
                    // and next at index 3 it is 3, so the next index wraps to 4 - 3 = 1.
                    int remaining = (int)(((byte*)_Last - (byte*)next) / StringSize);
                    if (shift < remaining)
                    {
                        next = (FileName*)((byte*)next + shiftBytes);
                    }
                    else
                    {
                        next = (FileName*)((byte*)_First + (shift - remaining) * StringSize);
                    }
                } while (next != start);
                factor--;
                start = (FileName*)((byte*)start - StringSize);
            } while (factor > 0);
        }
    }

    /// <summary>
    /// Adds the element distance from _First to _Last to *_Off instead of overwriting it.
    /// </summary>
    internal static unsafe void AccumulateDistance(FileName* _First, FileName* _Last, int* _Off, std.random_access_iterator_tag tag)
    {
        *_Off = (int)(*_Off + ((byte*)_Last - (byte*)_First) / StringSize);
    }

    internal static unsafe void Advance(FileName** _Where, int _Off, std.random_access_iterator_tag tag)
    {
        *_Where = (FileName*)((byte*)*_Where + _Off * StringSize);
    }

    /// <summary>
    /// Finds the first element not less than *_Val with LowerBound, then reports a match only if
    /// *_Val is not less than that element either.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool BinarySearch(char* _First, char* _Last, char* _Val)
    {
        _First = LowerBound(_First, _Last, _Val, 0);
        return _First != _Last && *_Val >= *_First;
    }

    internal static unsafe std.wstring* StringValueType(std.wstring* value)
    {
        return null;
    }

    internal static unsafe std.char_iterator* ConstructCharIterator(std.char_iterator* iterator, char* _Right)
    {
        *(char**)iterator = _Right;
        return iterator;
    }

    /// <summary>
    /// Orders three chosen samples so that _Mid holds their median; _Last is the last element
    /// itself, not one past it.
    /// </summary>
    internal static unsafe void MedianOfThree(char* _First, char* _Mid, char* _Last)
    {
        int count = (int)(_Last - _First);
        char* low = _First;
        char* high = _Last;
        char temp;
        // Above 40 elements, each of the three positions first takes the median of its own triple
        // spaced step apart, giving a pivot that is harder to skew.
        if (40 < count)
        {
            // For example, _Last - _First = 63 gives step 8: triples at 0, 8, 16 and 47, 55, 63
            // around the ends, after which low is index 8 and high is index 55.
            int step = (count + 1) / 8;
            low = _First + step;
            high = _Last - step;
            SortThree(_First, low, _First + 2 * step);
            SortThree(_Mid - step, _Mid, _Mid + step);
            SortThree(_Last - 2 * step, high, _Last);
        }
        // Three compare-and-swaps leave *low <= *_Mid <= *high.
        if (*_Mid < *low)
        {
            temp = *_Mid;
            *_Mid = *low;
            *low = temp;
        }
        if (*high < *_Mid)
        {
            temp = *high;
            *high = *_Mid;
            *_Mid = temp;
        }
        if (*_Mid < *low)
        {
            temp = *_Mid;
            *_Mid = *low;
            *low = temp;
        }
    }

    /// <summary>
    /// Copies the two pointed-to char pointers into the pair's two slots and returns the pair.
    /// </summary>
    internal static unsafe std.char_pointer_pair* MakePair(std.char_pointer_pair* pair, char** _Val1, char** _Val2)
    {
        char** values = (char**)pair;
        values[0] = *_Val1;
        values[1] = *_Val2;
        return pair;
    }

    /// <summary>
    /// Turns [_First, _Last) into a max-heap bottom-up; each element is first sunk to a leaf along
    /// larger children and then raised back to its place. The last two parameters are not read.
    /// </summary>
    internal static unsafe void BuildHeap(char* _First, char* _Last, int* distanceType, char* valueType)
    {
        int bottom = (int)(_Last - _First);
        // Only indices below count / 2 have children, so processing starts just below bottom / 2
        // and runs down to 0.
        int start = bottom / 2;
        while (0 < start)
        {
            start--;
            char value = _First[start];
            int hole = start;
            // child starts at the right child; the left child at child - 1 is taken instead when
            // the right is smaller, so ties go to the right.
            int child = 2 * start + 2;
            while (child < bottom)
            {
                if (_First[child] < _First[child - 1])
                {
                    child--;
                }
                _First[hole] = _First[child];
                hole = child;
                child = child * 2 + 2;
            }
            // child equal to bottom means the node has only a left child, the last element, which
            // moves up into the hole.
            if (child == bottom)
            {
                _First[hole] = _First[bottom - 1];
                hole = bottom - 1;
            }
            int parent = (hole - 1) / 2;
            while (start < hole)
            {
                char parentValue = _First[parent];
                // Stops at a parent at least as large, and the loop never raises the value above
                // start. For example, [1, 5, 3] becomes [5, 1, 3].
                if (parentValue >= value)
                {
                    break;
                }
                _First[hole] = parentValue;
                hole = parent;
                parent = (parent - 1) / 2;
            }
            // The saved value fills the final hole, so each element present at the start is still
            // present at the end.
            _First[hole] = value;
        }
    }
}
