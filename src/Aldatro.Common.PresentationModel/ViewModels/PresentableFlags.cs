using System;

// ReSharper disable once CheckNamespace
namespace Aldatro.Common.PresentationModel.ViewModels
{
    /// <summary>
    /// Only None, with value zero, exists; any new member must be a distinct power of two so that
    /// members can combine.
    /// </summary>
    [Flags]
    public enum PresentableFlags
    {
        None
    }
}
