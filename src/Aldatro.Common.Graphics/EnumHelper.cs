/*
 * Returns every declared value of an enum type as an array of that enum type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aldatro.Common.Graphics
{
    public static class EnumHelper
    {
        public static IEnumerable<T> GetValues<T>()
        {
            return Enum.GetValues(typeof(T)).Cast<T>().ToArray();
        }
    }
}
