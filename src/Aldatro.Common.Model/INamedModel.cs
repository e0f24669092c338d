/*
 * Read-only name; IRenamableModel declares renaming as a separate contract.
 */
namespace Aldatro.Common.Model
{
    public interface INamedModel
    {
        string Name { get; }
    }
}
