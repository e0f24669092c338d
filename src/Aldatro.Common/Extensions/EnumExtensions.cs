/*
 * Reflection helpers that read an enum member's Description attribute and test whether a value is
 * named.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Aldatro.Common.Extensions
{
    public static class EnumExtensions
    {
        public static string GetMemberDescription(this Enum thisEnum)
        {
            // Needs a value whose ToString is a single member name; combined flags or unnamed
            // numbers find no member, so First throws.
            var member = thisEnum.GetType().GetMember(thisEnum.ToString()).First();
            var attribute = member.GetCustomAttribute<DescriptionAttribute>();

            return attribute?.Description;
        }

        public static bool IsDefined(this Enum thisEnum)
        {
            return Enum.IsDefined(thisEnum.GetType(), thisEnum);
        }
    }
}
