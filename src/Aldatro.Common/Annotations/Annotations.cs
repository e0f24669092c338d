using System;

namespace Aldatro.Common.Annotations
{
    /// <summary>
    /// Each condition has an explicit number, so reordering the members does not change the stored
    /// values.
    /// </summary>
    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }

    /// <summary>
    /// Provides a hint that the collection might be modified, and how.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0x00,
        Read = 0x01,
        ModifyExistingContent = 0x02,
        /// <summary>
        /// 0x06 also sets the ModifyExistingContent bit (0x02), so a flag test for
        /// ModifyExistingContent is true for UpdatedContent too.
        /// </summary>
        UpdatedContent = 0x06
    }

    /// <summary>
    /// Describes usage source of the symbol to be marked as used by the ReSharper's "Unused Symbol" analysis.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1|2|4 = 7, which leaves out InstantiatedNoFixedConstructorSignature (8).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Symbol is accessed.</summary>
        Access = 1,
        /// <summary>Symbol is assigned to.</summary>
        Assign = 2,
        /// <summary>Symbol is instantiated implicitly. Fields of classes, structures and interfaces. Method parameters of delegate types.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Symbol is instantiated explicitly, including use of a constuctor and object initializer. Constructors.</summary>
        InstantiatedNoFixedConstructorSignature = 8,
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default is Itself alone (1), so members are not included unless Members is set as well.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of entity marked with attribute are considered used.</summary>
        Members = 2,
        /// <summary>Everything in entity marked with attribute are considered used.</summary>
        WithMembers = Itself | Members
    }
}
