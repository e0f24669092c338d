/*
 * Renaming operation, kept apart from the read-only name in INamedModel.
 */
namespace Aldatro.Common.Model
{
    public interface IRenamableModel
    {
        void SetName(string name);
    }
}
