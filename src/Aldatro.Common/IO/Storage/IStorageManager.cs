/*
 * Contract for a storage hierarchy: its root node and the lookup of a node by path.
 */
namespace Aldatro.Common.IO.Storage
{
    public interface IStorageManager
    {
        IStorageNode RootNode { get; }

        IStorageNode OpenNode(StoragePath path);
    }
}
