/*
 * Describes how one property is shown, constrained and validated for a generic property editor,
 * including the types that supply its behaviors.
 */
using System;

using Aldatro.Common.PresentationModel.Validation;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    public interface IPresentableDescriptor
    {
        string Caption { get; }
        string Category { get; }
        int Index { get; }

        string Description { get; }
        string Unit { get; }

        bool IsRequired { get; }
        bool IsValidatable { get; }
        ValidationStatus UnsatisfiedStatus { get; }

        PresentableUsage Usage { get; }
		PresentableFlags Flags { get; }
        
        object MinValue { get; }
        object MaxValue { get; }
        object Increment { get; }

        object BrowseParameter { get; }

        string RadioGroup { get; }

        /// <summary>
        /// These four are Type values rather than instances, matching by role the validator,
        /// options, enabler and visibility interfaces.
        /// </summary>
        Type Validator { get; }
        Type Options { get; }
        Type Enabler { get; }
        Type VisibilityEnabler { get; }

        string BrowsingKey { get; }
    }
}
