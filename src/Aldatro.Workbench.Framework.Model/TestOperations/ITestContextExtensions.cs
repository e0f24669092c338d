/*
 * Formatting overload for test logging that builds the message with string.Format before handing
 * it to the context.
 */
using System.Diagnostics.CodeAnalysis;

namespace Aldatro.Workbench.Framework.Model.TestOperations
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class ITestContextExtensions
    {
        public static void WriteLogMessage(this ITestContext self, string format, params object[] args)
        {
            // Literal braces in format must be written as {{ and }}, otherwise string.Format
            // throws FormatException.
            self.WriteLogMessage(string.Format(format, args));
        }
    }
}
