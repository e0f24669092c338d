/*
 * Adds a byte offset to a pointer, computing in 64-bit arithmetic.
 */
using System;

public static class IntPtrExtensions
{
    public static IntPtr Offset(this IntPtr self, long offset)
    {
        return new IntPtr(self.ToInt64() + offset);
    }
}
