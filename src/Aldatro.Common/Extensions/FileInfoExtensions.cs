/*
 * Compares two files for identical content by reading both fully into memory.
 */
using System.IO;

namespace Aldatro.Common.Extensions
{
    public static class FileInfoExtensions
    {
        public static bool BytewiseCompare(this FileInfo self, FileInfo file)
        {
            var thisSourceBytes = File.ReadAllBytes(self.FullName);
            var otherSourceBytes = File.ReadAllBytes(file.FullName);

            // Different lengths settle the result without comparing bytes; equal lengths fall
            // through to a byte-by-byte check that stops at the first difference.
            if (thisSourceBytes.Length != otherSourceBytes.Length)
            {
                return false;
            }

            for(int i = 0; i < thisSourceBytes.Length; i++)
            {
                if (thisSourceBytes[i] != otherSourceBytes[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
