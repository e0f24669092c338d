/*
 * Renders a byte array as uppercase two-digit hex text, either as comma-separated 0x literals or
 * as space-separated pairs.
 */
using System;

namespace Aldatro.Workbench.Helpers.Model
{
    public static class MessageFormatting
    {
        /// <summary>
        /// For {0x1A, 0x05}, codeFormat true gives "0x1A, 0x05" and false gives "1A 05"; a null
        /// buffer throws when Length is read.
        /// </summary>
        public static string ToHexString(byte[] buffer, bool codeFormat)
        {
            string message = String.Empty;

            int count = buffer.Length;
            if (codeFormat == true)
            {
                for (int i = 0; i < count; i++)
                {
                    // The last byte returns at once, so no trailing separator is added.
                    if (i == count - 1)
                    {
                        message = message + "0x" + buffer[i].ToString("X2");
                        return message;
                    }
                    message = message + "0x" + buffer[i].ToString("X2") + ", ";

                }

            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (i == count - 1)
                    {
                        message += buffer[i].ToString("X2");
                        return message;
                    }
                    message = message + buffer[i].ToString("X2") + " ";

                }
            }

            // Reached only for an empty buffer, which yields an empty string.
            return message;
        }
    }
}
