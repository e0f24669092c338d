using System;
using System.ComponentModel.Composition;

namespace Aldatro.Common.Ioc
{
    /// <summary>
    /// Can be used to assign an exported interface to a specific composition
    /// group. This enables you to create different compositions within the
    /// scope of your app without affecting the global composition.
    /// </summary>
    public class CompositionGroupAttribute : Attribute
    {
        /// <summary>
        /// Omitting the argument leaves Name null.
        /// </summary>
        public CompositionGroupAttribute(string name = null)
        {
            Name = name;
        }

        /// <summary>
        /// Only the constructor sets Name, so it stays fixed once the attribute exists.
        /// </summary>
        public string Name { get; private set; }
    }
}
