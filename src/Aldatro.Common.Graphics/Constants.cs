/*
 * Holds the component group name shared by this graphics library.
 */
namespace Aldatro.Common.Graphics
{
    public class Constants
    {
        public const string ComponentGroup = @"Direct3D9";
    }
}
