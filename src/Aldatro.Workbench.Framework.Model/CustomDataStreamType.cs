/*
 * Names the kind of a custom data stream: none, a file, or custom.
 */
namespace Aldatro.Workbench.Framework.Model
{
    public enum CustomDataStreamType
    { 
        None,
        File,
        Custom
    }
}
