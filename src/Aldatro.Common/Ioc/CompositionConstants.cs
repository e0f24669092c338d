/*
 * Attribute class carrying the string key for a composition group.
 */
using System;

namespace Aldatro.Common.Ioc
{
    public class CompositionConstants : Attribute
    {
        public const string CompositionGroup = "composition-group";
    }
}
