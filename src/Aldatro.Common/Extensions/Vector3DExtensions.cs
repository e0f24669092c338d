/*
 * Formats a Vector3D as X;Y;Z with semicolons, each component in the current culture.
 */
using System.Windows.Media.Media3D;

namespace Aldatro.Common.Extensions
{
    public static class Vector3DExtensions
    {
        public static string ToCsvString(this Vector3D vector)
        {
            return $"{vector.X};{vector.Y};{vector.Z}";
        }
    }
}
