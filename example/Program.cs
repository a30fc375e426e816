/*
 * Runs the library end to end on the command-line arguments. Each argument is copied into a native
 * wide-string list, which is printed, rotated left by one and printed again. Each name is then
 * scanned against a sorted three-char separator set. Names are read through StringChars and the
 * length word at byte 16, and the set and the list are both released before exit.
 */
using System;

// Keeps the file names given on the command line in a native list, rotates them,
// and counts the separators of each, as a caller of the library would.
internal static unsafe class Program
{
    private static string Text(std.wstring* name)
    {
        return new string(Module1.StringChars(name), 0, *(int*)((byte*)name + 16));
    }

    private static void Print(std.wstring_vector* list)
    {
        Console.WriteLine($"size {Module1.Size(list)}, capacity {Module1.Capacity(list)}");
        // Elements lie 28 bytes apart, and IsInside ends the walk at the list's end.
        for (std.wstring* name = *(std.wstring**)list; Module1.IsInside(list, name); name = (std.wstring*)((byte*)name + 28))
        {
            Console.WriteLine($"  {Text(name)}");
        }
    }

    private static void Main(string[] args)
    {
        std.wstring_vector list = default;
        foreach (string arg in args)
        {
            fixed (char* chars = arg)
            {
                // A string that points at the pinned chars; PushBack copies them.
                std.wstring name = default;
                *(char**)&name = chars;
                *(uint*)((byte*)&name + 16) = (uint)arg.Length;
                *(uint*)((byte*)&name + 20) = Math.Max((uint)arg.Length, 8u);
                // The capacity above is at least 8, so StringChars reads the first field as the
                // pointer to the pinned chars, even for short arguments.
                Module1.PushBack(&list, &name);
            }
        }
        Print(&list);

        FileName* first = *(FileName**)&list;
        // Min keeps the middle at first when there are no arguments, so nothing moves; names a, b,
        // c become b, c, a.
        Module1.Rotate(first, first + Math.Min(1, args.Length), first + args.Length);
        Console.WriteLine("rotated by one:");
        Print(&list);

        boost.algorithm.detail.character_set separators;
        fixed (char* chars = "\\/.")
        {
            // The separators fill the set's inline buffer, and the size word at byte 16 is then
            // set to 3.
            Module1.CopyChars(chars, chars + 3, (char*)&separators);
        }
        *(uint*)((byte*)&separators + 16) = 3;
        char* set = (char*)&separators;
        // BinarySearch needs ascending order, which for these chars is '.', '/', '\\'.
        Module1.Sort(set, set + 3);
        for (std.wstring* name = *(std.wstring**)&list; Module1.IsInside(&list, name); name = (std.wstring*)((byte*)name + 28))
        {
            int count = 0;
            // The scan stops at the terminator that the library writes after each copied name; the
            // tests check it after copies.
            for (char* c = Module1.StringChars(name); *c != '\0'; c++)
            {
                count += Module1.BinarySearch(set, set + 3, c) ? 1 : 0;
            }
            Console.WriteLine($"{Text(name)}: {count} separators");
        }
        // A three-char set stays inline, so releasing it frees no buffer.
        Module1.ReleaseCharacterSet(&separators);
        Module1.ReleaseVector(&list);
    }
}
