/*
 * Exercises the library through raw native layouts, the way a caller does. Strings are built by
 * writing the char pointer, the length at byte 16 and the capacity at byte 20. Lists are walked
 * from their first pointer in 28-byte steps. Finder functions get a vtable whose manager counts
 * clones and destroys. The facts cover list growth, swaps and moves; string copy and destruction;
 * comparison and rotation of name runs; char sorting and searching; and function and iterator
 * copying. Helpers copy names into library-owned strings, so no test keeps a pointer into a pinned
 * buffer.
 */
using System;
using Xunit;

public unsafe class Module1Tests
{
    /// <summary>
    /// Byte size of std.wstring and FileName, used to step between elements.
    /// </summary>
    private const int StringSize = 28;

    // Builds a name the way a caller would: a string that points at pinned chars, copied by the library.
    private static void Make(std.wstring* str, string text)
    {
        fixed (char* chars = text)
        {
            std.wstring source = default;
            *(char**)&source = chars;
            *(uint*)((byte*)&source + 16) = (uint)text.Length;
            *(uint*)((byte*)&source + 20) = Math.Max((uint)text.Length, 8u);
            // A capacity of at least 8 makes the source point at the pinned chars.
            // ConstructElement copies them into str, so str stays valid after the fixed block
            // ends.
            Module1.ConstructElement(null, str, &source);
        }
    }

    private static string Text(void* str)
    {
        // Reads the stored length rather than scanning for the terminator.
        return new string(Module1.StringChars((std.wstring*)str), 0, *(int*)((byte*)str + 16));
    }

    private static uint CapacityOf(void* str)
    {
        return *(uint*)((byte*)str + 20);
    }

    private static std.wstring* At(std.wstring_vector* list, int index)
    {
        // The list's first field points at element 0.
        return (std.wstring*)(*(byte**)list + index * StringSize);
    }

    private static void Push(std.wstring_vector* list, string text)
    {
        std.wstring temp;
        Make(&temp, text);
        Module1.PushBack(list, &temp);
        // PushBack has copied the temporary, so the temporary's own buffer is freed here.
        Module1.DestroyString(&temp);
    }

    private static string[] Names(std.wstring_vector* list)
    {
        var names = new string[Module1.Size(list)];
        // Walks with the iterator, checking that each position is inside the list and that the
        // position one past the last is not.
        std.wstring_vector_iterator iterator;
        *(std.wstring**)&iterator = At(list, 0);
        for (int i = 0; i < names.Length; i++)
        {
            Assert.True(Module1.IsInside(list, Module1.IteratorTarget(&iterator)));
            names[i] = Text(Module1.IteratorTarget(&iterator));
            Module1.IteratorIncrement(&iterator);
        }
        Assert.False(Module1.IsInside(list, Module1.IteratorTarget(&iterator)));
        return names;
    }

    [Fact]
    public void KeepsAListOfFileNames()
    {
        std.wstring_vector list = default, other = default, moved, assigned = default, handed = default;
        foreach (string name in new[] { "readme.txt", "a", "src/model/Module1.FileNames.cs", "" })
        {
            Push(&list, name);
        }
        Assert.Equal(new[] { "readme.txt", "a", "src/model/Module1.FileNames.cs", "" }, Names(&list));
        // Four single pushes end at a capacity of exactly 4.
        Assert.Equal(4u, Module1.Capacity(&list));

        // Pushes a copy of element 2 while the list is full, so the source lies in the storage
        // being replaced. The name must be copied before that block is freed. Capacity grows from
        // 4 to 6.
        Module1.PushBack(&list, At(&list, 2));
        Assert.Equal(new[] { "readme.txt", "a", "src/model/Module1.FileNames.cs", "", "src/model/Module1.FileNames.cs" }, Names(&list));
        Assert.Equal(6u, Module1.Capacity(&list));
        // GrowTo gives one and a half times the current 6, or the request when that is larger.
        Assert.Equal(9u, Module1.GrowTo(&list, 6));
        Assert.Equal(20u, Module1.GrowTo(&list, 20));

        Push(&other, "other");
        // Swapping exchanges contents: list gets the single name and other gets the five.
        Module1.SwapVectors(&list, &other);
        Assert.Equal(new[] { "other" }, Names(&list));
        Assert.Equal(5, Names(&other).Length);

        // Each move empties its source, which is checked below by zero size and capacity, so only
        // list and handed still own storage at the end.
        Module1.MoveConstructVector(&moved, &other);
        Module1.MoveAssignVector(&assigned, &moved);
        Push(&handed, "replaced");
        // AssignRvalue drops handed's own name and takes the moved names.
        Module1.AssignRvalue(&handed, &assigned);
        Assert.Equal(new[] { "readme.txt", "a", "src/model/Module1.FileNames.cs", "", "src/model/Module1.FileNames.cs" }, Names(&handed));
        foreach (std.wstring_vector source in new[] { other, moved, assigned })
        {
            Assert.Equal(0u, Module1.Size(&source));
            Assert.Equal(0u, Module1.Capacity(&source));
        }
        Module1.ReleaseVector(&list);
        Module1.ReleaseVector(&handed);
    }

    [Fact]
    public void MakesAndDropsFileNameStrings()
    {
        // Eight slots: the first two are sources, later slots take copies, and every slot is
        // destroyed by the end.
        std.wstring* names = stackalloc std.wstring[8];
        Make(&names[0], "short");
        Make(&names[1], "a-longer-file-name.txt");
        // "short" fits inline, so its chars are the struct itself, while the 22-char name lives on
        // the heap.
        Assert.True(Module1.StringChars(&names[0]) == (char*)&names[0]);
        Assert.True(Module1.StringChars(&names[1]) != (char*)&names[1]);

        // copies[i] is names[i + 2]: the long name goes to slot 2, two copies of "short" to slots
        // 3 and 4, and names[0] and names[1] to slots 5 and 6.
        FileName* copies = (FileName*)&names[2];
        Module1.ConstructFileName(null, &copies[0], (FileName*)&names[1]);
        Module1.UninitializedFillN(&copies[1], 2, (FileName*)&names[0], null);
        Module1.UninitializedCopy((FileName*)&names[0], (FileName*)&names[2], &copies[3], null);
        // Destroying the source after copying shows that every copy owns its chars.
        Module1.DestroyString(&names[1]);
        Assert.Equal(new[] { "a-longer-file-name.txt", "short", "short", "short", "a-longer-file-name.txt" },
            new[] { Text(&copies[0]), Text(&copies[1]), Text(&copies[2]), Text(&copies[3]), Text(&copies[4]) });
        // Each copy has a terminator right after its 22 or 5 chars.
        Assert.Equal('\0', Module1.StringChars((std.wstring*)&copies[0])[22]);
        Assert.Equal('\0', Module1.StringChars((std.wstring*)&copies[1])[5]);

        // Slot 0 now holds "x". Both CopyConstructRange overloads copy it into slots 2 and 3. Slot
        // 6 is destroyed and then receives slot 2 by a move. Slot 7 copies slot 3, and slot 1 is
        // built from slot 4's "short".
        Make(&names[0], "x");
        Module1.CopyConstructRange(&names[0], &names[1], &names[2]);
        Module1.CopyConstructRange(&names[0], &names[1], &names[3], default);
        Module1.DestroyRange(&names[6], &names[7], null);
        Module1.UninitializedMove(null, &names[2], &names[3], &names[6]);
        Module1.UninitializedCopy(&names[3], &names[4], &names[7], null);
        Module1.ConstructString(null, &names[1], &names[4]);
        Assert.Equal(new[] { "x", "x", "short", "x", "x", "short" },
            new[] { Text(&names[2]), Text(&names[3]), Text(&names[1]), Text(&names[6]), Text(&names[7]), Text(&names[5]) });

        // Every destroy path leaves its slot as an empty inline string of capacity 7, which the
        // loop checks for all eight slots.
        Module1.Destroy(null, &names[0]);
        Module1.DestroyElement(null, &names[1]);
        Assert.Equal(0, Module1.ReleaseString(&names[5]));
        Module1.DestroyRange(&names[2], &names[5], null, default);
        Module1.DestroyRange(&names[6], &names[8], null);
        for (int i = 0; i < 8; i++)
        {
            Assert.Equal("", Text(&names[i]));
            Assert.Equal(7u, CapacityOf(&names[i]));
        }

        // One string in allocated storage; DestroyAndFree destroys it, frees the block and returns
        // the pointer it was given.
        std.wstring* stored = Module1.Allocate(null, 1);
        Make(stored, "a-longer-file-name.txt");
        Assert.True(Module1.DestroyAndFree(stored, 1) == stored);
    }

    [Fact]
    public void NamesMoveToTheHeapPastSevenCharsAndPushReadsItsOwnElement()
    {
        std.wstring seven, eight;
        Make(&seven, "1234567");
        Make(&eight, "12345678");
        // Seven chars fit inline with capacity 7; eight need a heap buffer.
        Assert.Equal(7u, CapacityOf(&seven));
        Assert.True(Module1.StringChars(&eight) != (char*)&eight);

        // The 7-char source fits the 8-capacity buffer, so that buffer is reused and capacity
        // stays 8.
        Module1.AssignString(&eight, &seven);
        Assert.Equal("1234567", Text(&eight));
        Assert.Equal(8u, CapacityOf(&eight));
        // Rebuilds seven as a 24-char name, too long for eight's buffer, so the next assignment
        // allocates.
        Make(&seven, "a-name-longer-than-eight");
        Module1.AssignString(&eight, &seven);
        Assert.Equal("a-name-longer-than-eight", Text(&eight));
        Module1.DestroyString(&seven);
        Module1.DestroyString(&eight);

        std.wstring_vector list = default;
        Push(&list, "first-long-name");
        Push(&list, "b");
        Push(&list, "c");
        Push(&list, "d");
        Push(&list, "e");
        // Five pushes give capacity 6, so the next push has room.
        Assert.Equal(6u, Module1.Capacity(&list));
        // The source is element 0 of the same list; with spare room, it stays in place and is
        // copied into the last slot.
        Module1.PushBack(&list, At(&list, 0));
        Assert.Equal(new[] { "first-long-name", "b", "c", "d", "e", "first-long-name" }, Names(&list));
        Module1.ReleaseVector(&list);
    }

    private static FileName* Run(std.wstring* names, params string[] texts)
    {
        // Builds consecutive names in the given slots and returns them viewed as a FileName run.
        for (int i = 0; i < texts.Length; i++)
        {
            Make(&names[i], texts[i]);
        }
        return (FileName*)names;
    }

    private static string[] Texts(FileName* first, int count)
    {
        var texts = new string[count];
        for (int i = 0; i < count; i++)
        {
            texts[i] = Text(&first[i]);
        }
        return texts;
    }

    [Fact]
    public void ComparesRunsOfNames()
    {
        std.wstring* names = stackalloc std.wstring[10];
        // Slots 0 to 7 hold four two-name runs. run and same are equal. later ends its second name
        // in 'f' instead of 'e'. shorter's second name, "beta", is a prefix of run's.
        FileName* run = Run(names, "alpha", "beta-is-long-name");
        FileName* same = Run(names + 2, "alpha", "beta-is-long-name");
        FileName* later = Run(names + 4, "alpha", "beta-is-long-namf");
        FileName* shorter = Run(names + 6, "alpha", "beta");

        Assert.True(Module1.Equal(run, run + 2, same));
        Assert.False(Module1.Equal(run, run + 2, later));
        Assert.False(Module1.Equal(run, run + 2, shorter));
        // Order is decided by the first differing name: later's is greater and shorter's prefix is
        // smaller. Equal runs are not less in either direction.
        Assert.True(Module1.LexicographicalCompare(run, run + 2, later, later + 2));
        Assert.False(Module1.LexicographicalCompare(later, later + 2, run, run + 2));
        Assert.True(Module1.LexicographicalCompare(shorter, shorter + 2, run, run + 2));
        Assert.False(Module1.LexicographicalCompare(run, run + 2, shorter, shorter + 2));
        Assert.False(Module1.LexicographicalCompare(run, run + 2, same, same + 2));
        Assert.False(Module1.LexicographicalCompare(same, same + 2, run, run + 2));
        // One name against two: the run that is a prefix of the other is less, and the reverse is
        // not.
        Assert.True(Module1.LexicographicalCompare(run, run + 1, same, same + 2));
        Assert.False(Module1.LexicographicalCompare(run, run + 2, same, same + 1));
    }

    [Fact]
    public void RotatesRunsOfNames()
    {
        std.wstring* names = stackalloc std.wstring[11];
        FileName* run = Run(names, "a", "b", "c-long-name-here", "d", "e");
        // Rotating at index 2 brings c, d, e to the front. The returned run + 3 is where the old
        // first name now sits, 3 from run.
        FileName* result = Module1.Rotate(run, run + 2, run + 5);
        Assert.Equal(new[] { "c-long-name-here", "d", "e", "a", "b" }, Texts(run, 5));
        Assert.True(result == run + 3);
        Assert.Equal(3, Module1.Distance(run, result));
        // With the middle at the start, the order is unchanged and the start is returned.
        Assert.True(Module1.Rotate(run, run, run + 5) == run);
        Assert.Equal(new[] { "c-long-name-here", "d", "e", "a", "b" }, Texts(run, 5));

        FileName* numbers = Run(names + 5, "1", "2", "3", "4", "5", "6");
        // Slots 5 to 10 hold 1 to 6, and rotating at index 4 gives 5, 6, 1, 2, 3, 4.
        Module1.Rotate(numbers, numbers + 4, numbers + 6, default);
        Assert.Equal(new[] { "5", "6", "1", "2", "3", "4" }, Texts(numbers, 6));

        FileName* where = Module1.UncheckedFileName(numbers);
        // Advancing 3 from the start reaches "2", and advancing by -3 returns to the start.
        Module1.Advance(&where, 3);
        Assert.Equal("2", Text(where));
        Module1.Advance(&where, -3, default);
        int distance = 1;
        // AccumulateDistance adds the 6 steps to the initial 1, giving 7.
        Module1.AccumulateDistance(where, numbers + 6, &distance, default);
        Assert.Equal(7, distance);
        // All 11 slots are destroyed, including the one holding the heap name.
        Module1.DestroyRange(names, names + 11, null);
    }

    /// <summary>
    /// 83 chars with repeats, both letter cases, digits, spaces and the separators.
    /// </summary>
    private const string Chars = "the quick brown fox jumps over the lazy dog; THE QUICK BROWN FOX! 0123456789 \\/:.*?";

    private static string Sorted(string text)
    {
        // Array.Sort orders chars by code unit, the same order as the library's char comparisons.
        char[] chars = text.ToCharArray();
        Array.Sort(chars);
        return new string(chars);
    }

    [Fact]
    public void SortsAndSearchesACharacterSet()
    {
        Assert.Equal(83, Chars.Length);
        char* set = stackalloc char[Chars.Length];
        fixed (char* source = Chars)
        {
            // CopyChars returns one past the last char written.
            Assert.True(Module1.CopyChars(source, source + Chars.Length, set) == set + Chars.Length);
            Module1.Sort(set, set + Chars.Length);
            Assert.Equal(Sorted(Chars), new string(set, 0, Chars.Length));

            char* heap = stackalloc char[Chars.Length];
            Module1.CopyChars(source, source + Chars.Length, heap, default);
            // MakeHeap followed by SortHeap gives the same ascending order as Sort.
            Module1.MakeHeap(heap, heap + Chars.Length);
            Module1.SortHeap(heap, heap + Chars.Length);
            Assert.Equal(Sorted(Chars), new string(heap, 0, Chars.Length));
        }
        foreach (char found in "/z")
        {
            // BinarySearch relies on the sorted set: '/' and 'z' occur, '#' does not, and an empty
            // range finds nothing.
            Assert.True(Module1.BinarySearch(set, set + Chars.Length, &found));
        }
        char missing = '#';
        Assert.False(Module1.BinarySearch(set, set + Chars.Length, &missing));
        Assert.False(Module1.BinarySearch(set, set, &missing));

        fixed (char* small = "dacba")
        {
            char* copy = stackalloc char[5];
            Module1.CopyChars(small, small + 5, copy);
            Module1.Sort(copy, copy + 5);
            Assert.Equal("aabcd", new string(copy, 0, 5));
        }

        boost.algorithm.detail.character_set inline, heapSet;
        // A size of 8 keeps the set inline, so release leaves its chars in place. A size of 9
        // means the first field is a heap buffer, which release frees.
        Module1.CopyChars(set, set + 8, (char*)&inline);
        *(uint*)((byte*)&inline + 16) = 8;
        Module1.ReleaseCharacterSet(&inline);
        Assert.Equal(new string(set, 0, 8), new string((char*)&inline, 0, 8));
        *(char**)&heapSet = (char*)System.Runtime.InteropServices.NativeMemory.Alloc(9, sizeof(char));
        *(uint*)((byte*)&heapSet + 16) = 9;
        Module1.ReleaseCharacterSet(&heapSet);
    }

    [Fact]
    public void SortOrdersDuplicatesAndFallsBackToTheHeapWhenPartitionsRunOut()
    {
        // 600 chars drawn from only 13 letters, giving long runs of equal chars.
        string text = "";
        for (int i = 0; i < 600; i++)
        {
            text += (char)('a' + (i * 7919 % 13));
        }
        char* chars = stackalloc char[text.Length];
        fixed (char* source = text)
        {
            Module1.CopyChars(source, source + text.Length, chars);
            Module1.Sort(chars, chars + text.Length);
            Assert.Equal(Sorted(text), new string(chars, 0, text.Length));

            Module1.CopyChars(source, source + text.Length, chars);
            // A budget of 1 drops to 0 after the first partition, so the larger part, still over
            // 32 chars, is heap-sorted.
            Module1.IntroSort(chars, chars + text.Length, 1);
            Assert.Equal(Sorted(text), new string(chars, 0, text.Length));
        }
    }

    /// <summary>
    /// Counters bumped by Manager; each function test resets them first.
    /// </summary>
    private static int clones;
    private static int destroys;

    // The functor's manager, as the library's caller supplies it: clones (0) or destroys (2) a buffer.
    private static void Manager(void* source, void* target, int operation)
    {
        // Only operations 0 and 2 are counted, and a clone copies the whole 24-byte buffer.
        if (operation == 0)
        {
            Buffer.MemoryCopy(source, target, 24, 24);
            clones++;
        }
        if (operation == 2)
        {
            destroys++;
        }
    }

    private static nint* ManagedVtable()
    {
        // Two entries, with the manager first and the second left zero; the pointer is stored
        // untagged, so copies go through the manager.
        nint* vtable = (nint*)System.Runtime.InteropServices.NativeMemory.AllocZeroed(2, 8);
        vtable[0] = (nint)(delegate*<void*, void*, int, void>)&Manager;
        return vtable;
    }

    [Fact]
    public void SplitIteratorsCopyAndDropTheirFinders()
    {
        clones = destroys = 0;
        nint* vtable = ManagedVtable();
        boost.algorithm.split_iterator source = default;
        *(nint**)&source = vtable;
        *(long*)((byte*)&source + 8) = 42;

        // The 42 was written at byte 8, the start of the function buffer.
        boost.split_iterator_adaptor made = default, assigned = default;
        boost.transform_iterator madeWithFunctor = default;
        Module1.ConstructIterator(&made, &source);
        Module1.ConstructIterator(&madeWithFunctor, &source, default);
        // Each construction clones the source's buffer once through the manager.
        Assert.Equal(2, clones);
        // Assigning into an empty iterator clones without a destroy, and self-assignment does
        // nothing. Assigning over madeWithFunctor destroys its old buffer and then clones, giving
        // 4 clones and 1 destroy.
        Module1.AssignIterator(&assigned, &made);
        Module1.AssignIterator(&assigned, &assigned);
        Module1.AssignIterator(&madeWithFunctor, (boost.transform_iterator*)&made);
        Assert.Equal(4, clones);
        Assert.Equal(1, destroys);
        Assert.Equal(42, *(long*)((byte*)&assigned + 8));
        Assert.True(*(nint**)&assigned == vtable);

        // Each destroy calls the manager once and leaves the vtable word null.
        Module1.DestroyIterator(&made);
        Module1.DestroyIterator(&assigned);
        Module1.DestroyIterator(&madeWithFunctor);
        Assert.Equal(4, destroys);
        Assert.True(*(void**)&made == null);

        boost.finder_function wide = default;
        *(ulong*)&wide = 0x1234_5678_9ABC_DEF1;
        // GetVtable clears the low tag bit.
        Assert.Equal(0x1234_5678_9ABC_DEF0ul, (ulong)Module1.GetVtable(&wide));
        boost.iterator_range range;
        *(long*)&range = -1;
        // Both 32-bit words are zeroed.
        Module1.InitializeIteratorRange(&range);
        Assert.Equal(0L, *(long*)&range);
        System.Runtime.InteropServices.NativeMemory.Free(vtable);
    }

    [Fact]
    public void FunctionsCopyBytewiseOrThroughTheirManager()
    {
        clones = destroys = 0;
        nint* vtable = ManagedVtable();
        boost.finder_function empty, copy, function;
        Module1.InitializeFunction(&empty);
        *(long*)&copy = 7;
        // An empty source leaves the destination empty, whatever its vtable word held.
        Module1.CopyFunction(&copy, &empty);
        Assert.True(*(void**)&copy == null);

        *(nint*)&function = (nint)vtable | 1;
        *(long*)((byte*)&function + 16) = 99;
        // A tagged vtable is copied bytewise with the tag kept, so the manager is not called.
        Module1.CopyFunction(&copy, &function);
        Assert.Equal((nint)vtable | 1, *(nint*)&copy);
        Assert.Equal(99, *(long*)((byte*)&copy + 16));
        Assert.Equal(0, clones);

        boost.algorithm.detail.finder_function detailed, detailedCopy;
        Module1.InitializeFunction(&detailed);
        *(nint**)&detailed = vtable;
        *(long*)((byte*)&detailed + 24) = 5;
        // An untagged vtable goes through the manager's clone, which copies the 24 bytes,
        // including the 5 at byte 24.
        Module1.CopyFunction(&detailedCopy, &detailed);
        Assert.True(*(nint**)&detailedCopy == vtable);
        Assert.Equal(5, *(long*)((byte*)&detailedCopy + 24));
        Assert.Equal(1, clones);
        System.Runtime.InteropServices.NativeMemory.Free(vtable);
    }
}
